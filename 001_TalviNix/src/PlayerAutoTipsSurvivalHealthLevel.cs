/*
 * Shows a prompt tip when any hero's hit points fall to minHpThresholdRatio of their maximum, and
 * aborts and clears the hint once hit points rise. The routine subscribes to the resource changes
 * of every hero player, waits for the threshold flag, shows the tip and then waits
 * closeTipAfterSeconds. Interacting with the prompt closes it and aborts. Abort and destroy both
 * unsubscribe from the heroes.
 */
namespace TalviNix
{
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;

    public class PlayerAutoTipsSurvivalHealthLevel : PlayerAutoTipsBase
    {
        public float minHpThresholdRatio = 0.5f;
        public float closeTipAfterSeconds = 4f;

        private bool _hpRatioReached;

        protected override void Start()
        {
            base.Start();

            // This is forced on so that _Trigger passes _OnInteract as the prompt callback.
            parameters.promptFunctionality = true;
        }

        public override IEnumerator _TipWaitingRoutine()
        {
            foreach(var player in PlayerEntity.allHeroPlayers)
            {
                player.AvatarState.OnResourceChanged += _OnResChanged;
            }

            yield return new WaitUntil(() => _hpRatioReached);
            _Trigger();

            yield return new WaitForSeconds(closeTipAfterSeconds);
        }

        protected override void _Abort()
        {
            base._Abort();

            foreach (var player in PlayerEntity.allHeroPlayers)
            {
                player.AvatarState.OnResourceChanged -= _OnResChanged;
            }

            _hpRatioReached = false;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            foreach (var player in PlayerEntity.allHeroPlayers)
            {
                player.AvatarState.OnResourceChanged -= _OnResChanged;
            }
        }

        protected override void _OnInteract()
        {
            base._OnInteract();

            _Close();
            _Abort();
        }

        private void _OnResChanged(AvatarState a, AvatarState.Resource r, float previousValue, float currentValue, float maxValue)
        {
            if(r == AvatarState.Resource.HitPoints)
            {
                // Any heal, even one before the tip shows, aborts the routine and marks the hint
                // as cleared.
                if(previousValue < currentValue)
                {
                    _Abort();
                    _Clear();
                    return;
                }

                // With the default of 0.5, 40 of 100 hit points gives 0.4, which sets the flag.
                if(currentValue / maxValue <= minHpThresholdRatio)
                {
                    _hpRatioReached = true;
                }
            }
        }
    }
}
