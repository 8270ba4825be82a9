/*
 * Shows a tip that prompts human players to use their class ability, and clears the hint when a
 * human starts one. The routine registers for ClassAbilityStart and waits one frame. It then
 * collects the avatar states of non-bot heroes and polls their cooldowns each frame. If an ability
 * is still ready after minActivationWaitTime seconds, the tip is shown, and it is closed again
 * once no human ability is ready. When the loop ends, the routine waits closeWaitTime and aborts,
 * which unregisters the callback and resets the list and flag.
 */
namespace TalviNix
{
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;

    public class PlayerAutoTipsAbility : PlayerAutoTipsBase
    {
        public float minActivationWaitTime = 5f;

        private List<AvatarState> _humanHeroes = new List<AvatarState>();
        private bool _abilityActivated = false;

        /// <summary>
        /// An ability counts as ready when its cooldown is exactly zero. The first ready hero
        /// found, scanning from the end of the list, supplies its ability icon if the tip has no
        /// image yet.
        /// </summary>
        private bool _IsHumanAbilityReady()
        {
            for (var i = _humanHeroes.Count - 1; i >= 0; i--)
            {
                if (_humanHeroes[i].CooldownRemaining == 0)
                {
                    if (parameters.image == null)
                        parameters.image = ((HeroAvatar)_humanHeroes[i].avatar).AbilityItem.GetIcon();

                    return true;
                }
            }

            return false;
        }

        private void _OnAbilityStart(IEventData data)
        {
            var eventData = data as Events.EventData;

            if (eventData == null)
                return;

            if (!eventData.player.IsBot())
            {
                _ShowCheckmark(true);

                _abilityActivated = true;
                _Clear();
            }
        }

        public override IEnumerator _TipWaitingRoutine()
        {
            GameManagers.Events.RegisterCallback("ClassAbilityStart", _OnAbilityStart);

            yield return null;

            foreach (var player in PlayerEntity.allHeroPlayers)
            {
                if (!player.character.RoomPlayer.IsBot())
                    _humanHeroes.Add(player.AvatarState);
            }

            while (IsListening)
            {
                if (_abilityActivated)
                    break;

                if (_IsHumanAbilityReady())
                {
                    yield return new WaitForSeconds(minActivationWaitTime);

                    // The readiness is checked again after the wait; if no ability is ready now,
                    // polling starts over without showing the tip.
                    if (!_IsHumanAbilityReady())
                        continue;

                    if (_abilityActivated)
                        break;

                    _Trigger();

                    // While the tip is up, it is removed as soon as no human ability is ready, and
                    // the outer loop resumes waiting.
                    while (!_abilityActivated)
                    {
                        if (!_IsHumanAbilityReady())
                        {
                            _Close();
                            break;
                        }

                        yield return null;
                    }

                    // The loop is left only after an ability was started; a tip that was merely
                    // closed goes back to waiting.
                    if (_abilityActivated)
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

            GameManagers.Events.UnregisterCallback("ClassAbilityStart", _OnAbilityStart);

            _humanHeroes.Clear();
            _abilityActivated = false;
        }
    }
}
