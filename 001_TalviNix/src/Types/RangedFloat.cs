using System;
using System.Collections.Generic;	//Allows the use of lists in your class
using UnityEngine; 					//Allows the use of Unity objects/components etc.
using Random = UnityEngine.Random;	//Allows the use of unity random, and redirects System random.

namespace TalviNix.Types {
	[Serializable]
	public struct RangedFloat {
		public float min;
		public float max;
		
		/// <summary>
		/// The float overload of Unity's Random.Range is inclusive, so either bound can be
		/// returned.
		/// </summary>
		public float GetRandom() {
			return Random.Range(min, max);
		}
		public RangedFloat(float min, float max) {
			this.min = min;
			this.max = max;
		}
	}
}
