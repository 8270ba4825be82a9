/*
 * Shows one lobby character model under a faction-specific root and keeps it for later
 * customization and animation. SetCharacter must run first: it looks up the lobby configuration,
 * picks a prefab by faction, replaces any earlier model and can apply a desaturated material
 * override. SetCustomization and Greet then work on that stored model, and SetCustomization caches
 * its customization helper.
 */
using System.Collections.Generic;
using UnityEngine;
using TalviNix.Progression;

namespace TalviNix.Inventory
{
	public class CharacterDisplay : MonoBehaviour
	{
		public Transform geometryRootViking;
		public Transform geometryRootBoss;
		public Material desaturatedMaterial;
		public Color desaturatedColor;
		
		private GameObject _geometry;
		private PlayerFaction _faction;
		private int _avatarType;
		private GeometryCustomizationHelper _helper;

		public void SetCharacter(PlayerFaction faction, int avatarType, bool desaturated = false, bool useSpecial = false, CustomizationConfig preInstantiationConfig = null)
		{
			_faction = faction;
			_avatarType = avatarType;
			// Avatar type 0 leaves the earlier model in place, but faction and type are still
			// stored, so _GetGeometryRoot already follows the new faction.
			if(_avatarType == 0)
			{
				return;
			}

			AvatarLobbyConfiguration lobbyConfig = GameManagers.Avatars.GetLobbyConfig(_faction, _avatarType);
			if(lobbyConfig == null)
			{
				return;
			}
			GameObject prefab = null;

			switch (_faction)
			{
			case PlayerFaction.BOSS:
				// Boss geometry index is 1 when useSpecial is set, else 0; factions other than
				// BOSS and HERO leave the prefab null, so nothing is replaced.
				prefab = lobbyConfig.GetGeometry(useSpecial ? 1 : 0, preInstantiationConfig);
				break;
			case PlayerFaction.HERO:
				prefab = lobbyConfig.GetGeometry((int)AvatarLobbyConfigurationHero.HeroGeometryType.Simple, preInstantiationConfig);
				break;
			}

			if (prefab != null)
			{
				// Earlier geometry is removed so that only one model is shown.
				if (_geometry != null)
				{
					Destroy(_geometry);
				}
				_geometry = Instantiate(prefab, _GetGeometryRoot());
				GeometryCustomizationHelper helper = _geometry.GetComponent<GeometryCustomizationHelper>();
				if(helper != null)
				{
					if (desaturated)
					{
						// The colour is written onto the referenced material itself before it is
						// handed to the helper as the kept override.
						desaturatedMaterial.color = desaturatedColor;
						helper.KeepOverridenMaterial = desaturated;
						helper.MaterialOverride = desaturatedMaterial;
						helper.ApplySpecialColorScheme(desaturatedMaterial);
					}
				}
			}
		}

		// Local cosmetics
		public void SetCustomization(List<int> cusElements)
		{
			if(_geometry == null)
			{
				return;
			}

			// The helper is cached and refreshed when the geometry changes.
			if(_helper == null || _helper.gameObject != _geometry)
			{
				_helper = _geometry.GetComponent<GeometryCustomizationHelper>();
			}

			if(_helper != null)
			{
				_helper.RefreshLook(cusElements.ToArray());
			}
		}

		public void Greet()
		{
			if(_geometry)
			{
				Animator animation = _geometry.GetComponentInChildren<Animator>();
				if(animation != null)
				{
					// The trigger is skipped while layer 0 is already in the Greet state, so
					// repeated calls do not queue a second greeting.
					if(!animation.GetCurrentAnimatorStateInfo(0).IsName("Greet"))
					{
						animation.SetTrigger("Greet");
					}
				}
			}
		}

		private Transform _GetGeometryRoot()
		{
			return (_faction == PlayerFaction.BOSS) ? geometryRootBoss : geometryRootViking;
		}
	}
}
