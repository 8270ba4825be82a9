/*
 * Describes one selectable map and lets it carry a modifiable shallow copy. CreateShallowCopy
 * clones the map, GetShallowCopy returns that clone, and GameMapList prefers the clone when it
 * exists.
 */
using System;
using UnityEngine;
using TalviNix.CustomParameters;

namespace TalviNix
{
	[Serializable]
	public class GameMap : IModifiableContainer
	{
		public string name;

		public string localizedNameTag;
		public string localizedDescriptionTag;
		public GameObject thumbnail;
		public Sprite loadingScreen;
		public Sprite mapIcon;
		public GameObject labelsPrefab;

		public string ContainerName
		{
			get { return name; }
		}

		public bool IsCopy
		{
			get { return _isCopy; }
		}

		/// <summary>
		/// Each call replaces any earlier copy. The clone points at itself, so asking the clone for
		/// its copy returns the clone.
		/// </summary>
		public void CreateShallowCopy()
		{
			_safeCopy = MemberwiseClone() as GameMap;
			_isCopy = false;

			_safeCopy._safeCopy = _safeCopy;
			_safeCopy._isCopy = false;
			_safeCopy._isCopy = true;
		}

		public void DestroyShallowCopy()
		{
			_safeCopy = null;
		}
		public IModifiableContainer GetShallowCopy()
		{
			return _safeCopy;
		}

		GameMap _safeCopy;
		bool _isCopy;

		[BoolModifiableParam("SelectableMap", false)]
		public bool enabledForSelection = true;
	}
}
