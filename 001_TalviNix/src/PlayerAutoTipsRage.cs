/*
 * Shows a tip that prompts human players to use rage while they are raging, and clears the hint
 * when a human starts the rage ability. The routine registers for RageAbilityStart, waits one
 * frame, then collects the avatar states of non-bot heroes and polls their raging flag each frame.
 * If a hero is still raging after minActivationWaitTime seconds, the tip is shown, and it is
 * closed once no human hero is raging. When the loop ends, the routine waits closeWaitTime and
 * aborts, which unregisters the callback and resets the list and flag.
 */
namespace TalviNix
{
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;

    public class PlayerAutoTipsRage : PlayerAutoTipsBase
    {
        public float minActivationWaitTime = 5f;

        private List<AvatarState> _humanHeroes = new List<AvatarState>();
        private bool _rageActivated = false;

        /// <summary>
        /// The first raging hero found, scanning from the end of the list, supplies its selectable
        /// gadget's icon if the tip has no image yet.
        /// </summary>
        private bool _IsHumanRaging()
        {
            for (var i = _humanHeroes.Count - 1; i >= 0; i--)
            {
                if (_humanHeroes[i].IsRaging)
                {
                    if (parameters.image == null)
                        parameters.image = ((HeroAvatar)_humanHeroes[i].avatar).SelectableGadget.GetIcon();

                    return true;
                }
            }

            return false;
        }

        private void _OnRageStart(IEventData data)
        {
            var eventData = data as Events.EventData;

            if (eventData == null)
                return;

            if (!eventData.player.IsBot())
            {
                _rageActivated = true;
                _Clear();
                _ShowCheckmark(true);
            }
        }

        public override IEnumerator _TipWaitingRoutine()
        {
            GameManagers.Events.RegisterCallback("RageAbilityStart", _OnRageStart);

            yield return null;

            foreach (var player in PlayerEntity.allHeroPlayers)
            {
                if (!player.character.RoomPlayer.IsBot())
                    _humanHeroes.Add(player.AvatarState);
            }

            while (IsListening)
            {
                if (_rageActivated)
                    break;

                if (_IsHumanRaging())
                {
                    yield return new WaitForSeconds(minActivationWaitTime);

                    // If raging ended during the wait, polling resumes without showing the tip.
                    if (!_IsHumanRaging())
                        continue;

                    if (_rageActivated)
                        break;

                    _Trigger();

                    // While the tip is up, it is closed as soon as no human hero is raging.
                    while (!_rageActivated)
                    {
                        if (!_IsHumanRaging())
                        {
                            _Close();
                            break;
                        }

                        yield return null;
                    }

                    // The loop is left only after rage was started; a tip that was merely closed
                    // goes back to waiting.
                    if (_rageActivated)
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

            GameManagers.Events.UnregisterCallback("RageAbilityStart", _OnRageStart);

            _humanHeroes.Clear();
            _rageActivated = false;
        }
    }
}
