/*
 * Payload classes for relay events, each wrapping one value or an array. The static c_ instances
 * are shared constants that callers pass as they are, so changing one of their values would change
 * it for every sender.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace TalviNix {
	public class BoolEventData : IEventData {
		public bool value;

		public BoolEventData(bool value) {
			this.value = value;
		}
		
		public static BoolEventData c_True = new BoolEventData(true);
		public static BoolEventData c_False = new BoolEventData(false);
	}
	/// <summary>
	/// Adds a silent flag to a boolean upgrade payload.
	/// </summary>
	public class BossUpgradeEventData : BoolEventData {

		public bool silentUpgrade;

		public BossUpgradeEventData(bool value, bool silent) : base(value) {
			this.silentUpgrade = silent;
		}
	}	
	public class FloatEventData : IEventData {
		public float value;

		public FloatEventData(float value) {
			this.value = value;
		}
		
		public static FloatEventData c_Zero = new FloatEventData(0f);
	}
	public class Vector2EventData : IEventData {
		public Vector2 value;

		public Vector2EventData(Vector2 value) {
			this.value = value;
		}
		
		public static Vector2EventData c_Zero = new Vector2EventData(Vector2.zero);
	}
	public class Vector3EventData : IEventData {
		public Vector3 value;

		public Vector3EventData(Vector3 value) {
			this.value = value;
		}
		
		public static Vector3EventData c_Zero = new Vector3EventData(Vector3.zero);
	}
	public class IntArrayEventData : IEventData {
		public int[] values;
		public int Length {
			get {
				return values.Length;
			}
		}
		/// <summary>
		/// Length and the indexer read and write the wrapped array directly.
		/// </summary>
		public int this[int index] {
			get {return values[index];}
			set {values[index] = value;}
		}
		public IntArrayEventData(int[] values) {
			this.values = values;
		}
		public IntArrayEventData(int count) {
			values = new int[count];
		}

		/// <summary>
		/// Copies positionally into the existing array. Extra input beyond its length throws, and
		/// shorter input leaves the remaining entries unchanged.
		/// </summary>
		public void Set(params int[] values) {
			for(int i = 0, c = values.Length; i < c; i++) {
				this.values[i] = values[i];
			}
		}
	}
	
	public class FloatArrayEventData : IEventData {
		public float[] values;

		public FloatArrayEventData(float[] values) {
			this.values = values;
		}
		public FloatArrayEventData(int count) {
			values = new float[count];
		}

		/// <summary>
		/// Same positional copy as IntArrayEventData.Set: longer input throws, and shorter input
		/// leaves trailing values.
		/// </summary>
		public void Set(params float[] values) {
			for(int i = 0, c = values.Length; i < c; i++) {
				this.values[i] = values[i];
			}
		}
	}

	public class StringArrayEventData : IEventData {
		public string[] values;

		/// <summary>
		/// When an existing array is passed, the params parameter stores that same array instance.
		/// </summary>
		public StringArrayEventData(params string[] values) {
			this.values = values;
		}
	}
}
