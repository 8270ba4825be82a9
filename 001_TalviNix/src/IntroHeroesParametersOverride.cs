/*
 * When the sibling GameSequence plays, this waits for the match countdown, then scales each hero's
 * max hit points, refills them to the new max and sets their weapon's rage gain multiplier.
 */
using System.Collections;
using UnityEngine;

namespace TalviNix
{
    public class IntroHeroesParametersOverride : MonoBehaviour
    {
        public float rageGainMultiplier = 1f;

        public float maxHitPointsMultiplier = 1.2f;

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

            foreach (var p in PlayerEntity.allHeroPlayers)
            {
                var hAS = p.AvatarState as HeroAvatarState;
                // The current maximum is scaled, e.g. 100 × 1.2 gives 120, so running this twice
                // compounds.
                var targetMaxHp = hAS.MaxHitPoints * maxHitPointsMultiplier;
                hAS.MaxHitPoints = targetMaxHp;
                hAS.HitPoints = targetMaxHp;

                (hAS.ItemEffects[hAS.avatar.Weapon.id] as HeroWeaponEffect).RageGainMultiplier = rageGainMultiplier;
            }
        }
    }
}
