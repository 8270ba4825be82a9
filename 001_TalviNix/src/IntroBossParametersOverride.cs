/*
 * When the sibling GameSequence plays, this waits for the boss player, then rewrites its avatar's
 * max and starting hit points, its upgrade threshold and its weapon rage gain.
 */
using TalviNix.UI;
using System.Collections;
using UnityEngine;

namespace TalviNix
{
    public class IntroBossParametersOverride : MonoBehaviour
    {
        public float maxHpValue = 10000f;
        public float startingHpValue = 10000f;
        [Range(0f, 1f)]
        public float upgradeThresholdRatio = .3f;

        public float bossRageGainMultiplier = 1f;

        private void Awake()
        {
            GetComponent<GameSequence>().OnPlay += _OnSequencePlay;
        }

        private void _OnSequencePlay()
        {
            StartCoroutine(_WaitForBossInitialisation());
        }

        private IEnumerator _WaitForBossInitialisation()
        {
            yield return new WaitUntil(() => PlayerEntity.bossPlayer != null);

            var bAS = PlayerEntity.bossPlayer.AvatarState as BossAvatarState;
            yield return null;

            // The HUD registration is removed while max hit points change and is re-added a frame
            // later, and the starting hit points are set only after re-registering.
            Menu<GameHUD>.Instance.Unregister(bAS);
            bAS.MaxHitPoints = maxHpValue;
            // The threshold is a fraction of max: 0.3 × 10000 gives 3000.
            bAS.UpgradeThresholdValue = upgradeThresholdRatio * maxHpValue;
            yield return null;
            Menu<GameHUD>.Instance.Register(bAS);
            bAS.HitPoints = startingHpValue;

            (bAS.ItemEffects[bAS.avatar.Weapon.id] as BossWeaponEffect).RageGainMultiplier = bossRageGainMultiplier;
        }
    }
}
