/*
 * Defines the item providers, and a serialised record tying an element id to a provider and a god
 * level.
 */
using System;
using UnityEngine;

namespace TalviNix.Progression
{
	public enum ItemProvider
	{
		Other,
		Freyja,
		Thor,
		Odin,
		Loki,
		Hel,
		Idun
	}

	[Serializable]
	public struct ProgressionElement
	{
		public ItemProvider itemProvider;
		public int elementId;
		public int godLevel;
	}
}
