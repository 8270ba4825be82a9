/*
 * Shows a heavy attack tip when no human heavy attack has been seen for minAttackWaitBeforeTip
 * seconds. Only AttackAttempt events flagged heavy from non-bot players count. Each one restamps
 * the last attack time, and reaching minAttacksBeforeAbort clears the hint and shows the
 * checkmark. Once the tip is shown, the counter restarts and the routine waits for that many heavy
 * attacks, then waits closeWaitTime and aborts.
 */
namespace TalviNix
{
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;

    public class PlayerAutoTipsHeavyAttack : PlayerAutoTipsBase
    {
        public int minAttacksBeforeAbort = 4;
        public float minAttackWaitBeforeTip = 10f;

        private int _attackCounter;
        private float _lastAttackTime;

        private void _OnAttackEvent(IEventData data)
        {
            var eventData = data as Events.AttackEventData;

            if (eventData == null)
                return;

            // Light attacks are ignored, so they neither count toward the total nor delay the tip.
            if (!eventData.heavy)
                return;

            if (eventData.player.IsBot())
                return;

            _attackCounter++;
            _lastAttackTime = Time.time;

            if (minAttacksBeforeAbort <= _attackCounter)
            {
                _Clear();
                _ShowCheckmark(true);
            }
        }

        public override IEnumerator _TipWaitingRoutine()
        {
            GameManagers.Events.RegisterCallback("AttackAttempt", _OnAttackEvent);

            // Timing starts when the routine begins, so a player who never attacks sees the tip
            // after the wait.
            _lastAttackTime = Time.time;

            while (IsListening)
            {
                if (minAttacksBeforeAbort < _attackCounter)
                    break;

                if ((Time.time - _lastAttackTime) > minAttackWaitBeforeTip)
                {
                    _Trigger();

                    _attackCounter = 0;

                    yield return new WaitUntil(() => minAttacksBeforeAbort <= _attackCounter);

                    break;
                }

                yield return null;
            }

            yield return new WaitForSeconds(closeWaitTime);

            _Abort();
        }

        protected override void _Abort()
        {
            base._Abort();

            _attackCounter = 0;

            GameManagers.Events.UnregisterCallback("AttackAttempt", _OnAttackEvent);
        }
    }
}
