/*
 * Shows a rage effect matching the hero's current rage level. ResourceChangedHandler maps each new
 * Rage value to a level through the hero parameters. The CurrentRageLevel setter plays that
 * level's effect, stops the other two and plays the announcer sound for any level but None. Setup
 * creates the three effects as children of this object.
 */
using UnityEngine;

namespace TalviNix
{
	public class HeroBehaviour_Rage : AvatarBehaviour
	{
		private HeroRageLevel _currentRageLevel;

		[Header("Prefabs")]
		public GameObject rageFxPrefabLvl1;
		public GameObject rageFxPrefabLvl2;
		public GameObject rageFxPrefabLvl3;

		[Header("Other")]
		public Material rageBodyMaterialLvl1;
		public Material rageBodyMaterialLvl2;
		public Material rageBodyMaterialLvl3;
		protected GameFx rageFxLevel1;
		protected GameFx rageFxLevel2;
		protected GameFx rageFxLevel3;

		private HeroRageLevel CurrentRageLevel
		{
			get
			{
				return _currentRageLevel;
			}
			set
			{
				// Only a change of level reaches the effects and the announcer, so repeated rage
				// updates within one level do nothing.
				if (_currentRageLevel == value)
					return;
				ToggleRageFx(value);
				if(value != HeroRageLevel.None)
					SoundManager.Play(SoundManager.AnnouncerEvent.HeroRage);
				_currentRageLevel = value;
			}
		}

		protected HeroParameters _config;
		protected HeroGeometry _geometry;

		public override void Setup(Avatar owner)
		{
			base.Setup(owner);
			_geometry = owner.Geometry as HeroGeometry;

			rageFxLevel1 = InstantiateFx(rageFxPrefabLvl1);
			rageFxLevel2 = InstantiateFx(rageFxPrefabLvl2);
			rageFxLevel3 = InstantiateFx(rageFxPrefabLvl3);
		}

		public override void Configure(PlayerParameters parameters)
		{
			base.Configure(parameters);
			_config = (HeroParameters)parameters;
		}

		public override void ResourceChangedHandler(AvatarState.Resource resource, float previous, float current, float max)
		{
			base.ResourceChangedHandler(resource, previous, current, max);

			if (resource != AvatarState.Resource.Rage)
				return;
			CurrentRageLevel = _config.GetRageLevel(current);
		}

		/// <summary>
		/// Calls PlayFx or StopFx on all three effects, so every prefab must be assigned and must
		/// carry a GameFx component; None stops them all.
		/// </summary>
		protected void ToggleRageFx(HeroRageLevel type)
		{
			if (type == HeroRageLevel.Level1)
			{
				rageFxLevel1.PlayFx();
			}
			else
			{
				rageFxLevel1.StopFx();
			}

			if (type == HeroRageLevel.Level2)
			{
				rageFxLevel2.PlayFx();
			}
			else
			{
				rageFxLevel2.StopFx();
			}

			if (type == HeroRageLevel.Level3)
			{
				rageFxLevel3.PlayFx();
			}
			else
			{
				rageFxLevel3.StopFx();
			}
		}

		protected GameFx InstantiateFx(GameObject prefab)
		{
			GameFx fx = null;
			// A missing prefab yields null; otherwise the instance is parented here at a zero
			// local offset.
			if (prefab)
			{
				fx = GameObject.Instantiate(prefab).GetComponent<GameFx>();
				fx.transform.SetParent(transform);
				fx.transform.localPosition = Vector3.zero;
			}
			return fx;
		}

	}
}
