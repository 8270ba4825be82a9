/*
 * Shows an attack tip when no human attack has been seen for minAttackWaitBeforeTip seconds, and
 * marks it done after enough human attacks. Each AttackAttempt event from a non-bot player
 * increments a counter and restamps the last attack time. Reaching minAttacksBeforeAbort clears
 * the hint and shows the checkmark. Once the tip is shown, the counter restarts at zero and the
 * routine waits for that many attacks, then waits closeWaitTime and aborts.
 */
namespace TalviNix
{
    using System.Collections;
    using UnityEngine;

    public class PlayerAutoTipsAttack : PlayerAutoTipsBase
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

            if (!eventData.player.IsBot())
            {
                _attackCounter++;

                if (minAttacksBeforeAbort <= _attackCounter)
                {
                    _Clear();
                    _ShowCheckmark(true);
                }

                _lastAttackTime = Time.time;
            }
        }

        public override IEnumerator _TipWaitingRoutine()
        {
            GameManagers.Events.RegisterCallback("AttackAttempt", _OnAttackEvent);

            _lastAttackTime = Time.time;

            while (IsListening)
            {
                // Before any tip is shown, the loop is left only when the count exceeds the limit;
                // with the default of 4, that is the fifth attack.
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
