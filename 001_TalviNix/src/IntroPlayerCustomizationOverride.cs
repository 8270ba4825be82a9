/*
 * When the sibling GameSequence plays, this waits for the countdown plus one frame, then reapplies
 * character customization to the boss and to each hero. Each player gets the config asset's entry
 * for them. When no entry matches and forceRefresh is set, they get their own character's
 * customization instead. The result is attached through the character manager and pushed to the
 * avatar geometry's customization helper.
 */
using System.Collections;
using UnityEngine;

namespace TalviNix
{
    public class IntroPlayerCustomizationOverride : MonoBehaviour
    {
        public bool forceRefresh = true;
        public PlayerCustomizationConfig playerCustomizationConfig;

        private void Awake()
        {
            GetComponent<GameSequence>().OnPlay += _OnSequencePlay;
        }

        private void _OnSequencePlay()
        {
            StartCoroutine(_WaitForVikingsInitialisation());
        }

        private IEnumerator _WaitForVikingsInitialisation()
        {
            yield return new WaitUntil(() => GameManagers.Match.GetState() == MatchManager.State.COUNTDOWN);
            yield return null;

            _OverridePlayerGeo(PlayerEntity.bossPlayer.character.RoomPlayer);
            foreach (var p in PlayerEntity.allHeroPlayers)
            {
                _OverridePlayerGeo(p.character.RoomPlayer);
            }
        }

        private void _OverridePlayerGeo(IGameRoomPlayer player)
        {
            if (player == null)
            {
                return;
            }
            // Without an asset, or with no entry for this player, config stays null here.
            Progression.CustomizationConfig config = null;
            if (playerCustomizationConfig != null)
            {
                config = playerCustomizationConfig.GetCustomizationConfig(player);
            }
            if (config == null)
            {
                // With forceRefresh off, players lacking an override are left untouched.
                if (!forceRefresh)
                    return;

                config = GameManagers.Characters.GetPlayerCharacter(player).Customization;
            }

            GameManagers.Characters.AttachToPlayer(player, null, config);
            var pEntity = PlayerEntity.GetPlayerEntity(player);
            if (pEntity == null)
            {
                return;
            }
            // The geometry refresh is skipped when the avatar has no helper component.
            var helper = pEntity.AvatarState.avatar.Geometry.GetComponent<Progression.GeometryCustomizationHelper>();
            if (helper != null)
            {
                helper.RefreshLook(config);
            }
        }
    }
}
