/*
 * Shows a movement tip when human-controlled heroes have not moved for notMovingWaitTime seconds,
 * and completes it as soon as one of them moves. The routine gathers the controllers of non-bot
 * heroes that are controlled on this client. Each frame it checks their move direction while
 * adding up the elapsed time. When it is done, it waits closeWaitTime and aborts.
 */
namespace TalviNix
{
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;
    using UI;

    public class PlayerAutoTipsMovement : PlayerAutoTipsBase
    {
        public float notMovingWaitTime = 3f;

        private float _waitTime;
        private bool _tipTriggered;

        private HashSet<HeroController> _humanControllers = new HashSet<HeroController>();

        protected override void _Abort()
        {
            base._Abort();

            _waitTime = 0f;
            _tipTriggered = false;
        }

        public override IEnumerator _TipWaitingRoutine()
        {
            foreach (var player in PlayerEntity.allHeroPlayers)
            {
                if (!player.character.RoomPlayer.IsBot() && player.isController)
                    _humanControllers.Add(HeroController.Get(player.character));
            }

            // With no human controllers, the loop is skipped and the routine goes straight to the
            // close wait.
            while (IsListening && _humanControllers.Count > 0)
            {
                // The tip is shown once; afterwards the else branch keeps polling for movement.
                if (!_tipTriggered && _waitTime >= notMovingWaitTime)
                {
                    _tipTriggered = true;
                    _Trigger();
                }
                else
                {
                    yield return null;

                    foreach (var controller in _humanControllers)
                    {
                        if (controller.MoveDirection != Vector2.zero)
                        {
                            // The break right after Remove leaves the enumeration at once, and
                            // clearing IsListening ends the outer loop.
                            _humanControllers.Remove(controller);

                            _Clear();
                            _ShowCheckmark(true);
                            IsListening = false;
                            break;
                        }
                    }

                    _waitTime += Time.deltaTime;
                }
            }

            yield return new WaitForSeconds(closeWaitTime);

            _Abort();
        }
    }
}
