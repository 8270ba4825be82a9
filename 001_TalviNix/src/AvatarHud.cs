/*
 * Base class for HUDs attached to an avatar. The static factory picks a prefab from the avatar's
 * configuration, instantiates it under the avatar, injects the avatar and then calls the virtual
 * Setup. Subclasses override Setup, Update and OnDestroy to build, refresh and tear down their
 * widgets.
 */
using UnityEngine;

namespace TalviNix
{
	/**
	 * Base class for any avatar hud.
	 */
	public class AvatarHud : MonoBehaviour
	{
		/// <summary>
		/// Uses the third-person prefab only when all four conditions hold: the avatar is local,
		/// its player is human, the match mode implements IThirdPersonViewMode, and that mode
		/// reports third-person view. If the chosen prefab is null, no HUD is created and null is
		/// returned.
		/// </summary>
		public static AvatarHud CreateHud(AvatarConfiguration config, Avatar playerAvatar)
		{
			GameObject prefab = null;

			IThirdPersonViewMode thirdPersonMode = GameManagers.Match.Mode as IThirdPersonViewMode;

			if (playerAvatar.IsLocalPlayer && playerAvatar.PlayerCharacter.RoomPlayer.IsHuman() && thirdPersonMode != null && thirdPersonMode.IsUsingThirdPersonView())
				prefab = config.hudPrefabThirdPerson;
			else prefab = config.hudPrefab;

			if (prefab == null)
				return null;

			var go = Instantiate(prefab);
			go.transform.SetParent(playerAvatar.transform);
			go.transform.Defaults();

			var avatarHud = go.GetComponent<AvatarHud>();
			// The avatar must be assigned before Setup, because subclass Setup methods read it
			// right away.
			avatarHud._avatar = playerAvatar;
			avatarHud.Setup();
			return avatarHud;
		}

		protected int _playerId;

		protected Avatar _avatar;

		public virtual void Setup()
		{
		}

		protected virtual void OnDestroy()
		{
		}

		protected virtual void Update()
		{
		}
	}
}
