/*
 * Declares float and int attributes that only store a minimum and a maximum; both are set once in
 * the constructor and never compared, so a min above max is kept as given.
 */
using System;
using UnityEngine;

namespace TalviNix.Types
{
	public class FloatRangeAttribute : Attribute
	{
		public FloatRangeAttribute(float min, float max)
		{
			this.Min = min;
			this.Max = max;
		}
		public float Min { get; private set; }
		public float Max { get; private set; }
	}

	public class IntRangeAttribute : Attribute
	{
		public IntRangeAttribute(int min, int max)
		{
			this.Min = min;
			this.Max = max;
		}

		public int Min { get; private set; }
		public int Max { get; private set; }
	}
}
