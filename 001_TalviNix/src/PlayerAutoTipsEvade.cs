/*
 * Shows an evade tip after a human player takes several hits without evading, and marks it done
 * after enough human evades. AttackDamage events for non-bot players count hits. A PlayerEvade
 * event from a non-bot player counts an evade and resets the hit count, and reaching
 * minEvadesToAbort clears the hint and shows the checkmark. Once the hit count exceeds
 * minDamageEventsWithoutDodge, the routine shows the tip, restarts the evade count and waits for
 * that many evades. It then waits closeWaitTime and aborts, which unregisters both callbacks.
 */
namespace TalviNix
{
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;

    public class PlayerAutoTipsEvade : PlayerAutoTipsBase
    {
        public int minEvadesToAbort = 3;
        public int minDamageEventsWithoutDodge = 3;

        private int _evadeCounter;
        private int _damageHitCounter;

        private void _OnDamageTakenEvent(IEventData data)
        {
            var eventData = data as Events.DamageEventData;

            if (eventData == null)
                return;

            if (eventData.player != null && !eventData.player.IsBot())
            {
                _damageHitCounter++;
            }
        }

        private void _OnEvadeEvent(IEventData data)
        {
            var eventData = data as Events.EventData;

            if (eventData == null)
                return;

            if (!eventData.player.IsBot())
            {
                _evadeCounter++;
                _damageHitCounter = 0;

                if (minEvadesToAbort <= _evadeCounter)
                {
                    _Clear();
                    _ShowCheckmark(true);
                }
            }
        }

        public override IEnumerator _TipWaitingRoutine()
        {
            GameManagers.Events.RegisterCallback("AttackDamage", _OnDamageTakenEvent);
            GameManagers.Events.RegisterCallback("PlayerEvade", _OnEvadeEvent);

            yield return null;

            while (IsListening)
            {
                if (minEvadesToAbort <= _evadeCounter)
                    break;

                // The comparison is strict, so with the default of 3 the fourth hit since the last
                // evade shows the tip.
                if(_damageHitCounter > minDamageEventsWithoutDodge)
                {
                    _Trigger();
                    // Evades made before the tip is shown do not count toward finishing it.
                    _evadeCounter = 0;

                    yield return new WaitUntil(() => minEvadesToAbort <= _evadeCounter);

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

            GameManagers.Events.UnregisterCallback("AttackDamage", _OnDamageTakenEvent);
            GameManagers.Events.UnregisterCallback("PlayerEvade", _OnEvadeEvent);

            _evadeCounter = 0;
            _damageHitCounter = 0;
        }
    }
}
