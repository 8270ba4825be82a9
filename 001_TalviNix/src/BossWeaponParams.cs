/*
 * Works out how much rage a boss weapon generates for each hero avatar and holds the base tuning
 * shared by boss weapons. GetRageGenRatio tries an avatar-specific ratio from rageGenRatios first.
 * If none is found, it falls back to a per-class ratio or to 1. Whichever it picks is multiplied
 * by rageGainMulti. Subclasses add their own fields and override SpecialAttackTime.
 */
using System.Collections.Generic;

using UnityEngine;
using TalviNix.CustomParameters;

namespace TalviNix
{
	public class BossWeaponParams : ItemParameters
	{
		#region AvatarRageGenRatio
		[System.Serializable]
		public struct AvatarRageGenRatio
		{
			public int heroAvatarId;
			public float rageGenRatio;
		}

		public AvatarRageGenRatio[] rageGenRatios;
		private Dictionary<int, float> _rageGens;

		/// <summary>
		/// Example: an entry for avatar 3 with ratio 2 and rageGainMulti 1.5 gives 3. An avatar
		/// with no entry that is passed as melee gives meleeHeroRageGenRatio × 1.5.
		/// </summary>
		public virtual float GetRageGenRatio(int avatarId, HeroClassType fallbackRatio)
		{

			if (rageGenRatios != null && rageGenRatios.Length > 0)
			{
				// The lookup is built once, on the first call with a non-empty array, and changes
				// made to rageGenRatios after that are not seen by it.
				if (_rageGens == null)
				{
					_rageGens = new Dictionary<int, float>();
					// Walking backwards means the first entry for a duplicate avatar id wins.
					for (int i = rageGenRatios.Length - 1; i >= 0; --i)
					{
						_rageGens[rageGenRatios[i].heroAvatarId] = rageGenRatios[i].rageGenRatio;
					}
				}

				float genRatio = 0;
				if (_rageGens.TryGetValue(avatarId, out genRatio))
				{
					return (genRatio * rageGainMulti);
				}
			}

			switch (fallbackRatio)
			{
				case HeroClassType.range:
					return (rangeHeroRageGenRatio * rageGainMulti);
				case HeroClassType.melee:
					return (meleeHeroRageGenRatio * rageGainMulti);
				default:
					return (1.0f * rageGainMulti);
			}
		}

		#endregion

		public virtual float SpecialAttackTime
		{
			get { return 0; }
		}

		[Header("Targeting")]
		public float cursorSensitivity = 50;


		[Header("Custom Rage Generation")]
		public float rangeHeroRageGenRatio = 1.0f;
		public float meleeHeroRageGenRatio = 1.0f;

		[HideInInspector]
		[FloatModifiableParam("BossRageGainMulty", 0.1f, 10f, 0.1f, true)]
		public float rageGainMulti = 1;
	}
}
