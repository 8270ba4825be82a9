/*
 * Actor for the Corrupted Guardian. The attack logic calls the Begin methods, which raise control
 * events 10 to 12 on the events channel. _OnControlEvent receives them and plays the matching
 * animation on the geometry. Animation events come back through ThrowAxe and StompHit and reach
 * the attack logic only on the master. The actor also reports health ratio changes and applies
 * totem heals.
 */
using System;
using UnityEngine;
using TalviNix.Utils;

namespace TalviNix
{
    public class CorruptedGuardianMinionActor : MeleeMinion, IBosslikeMinion
    {
        #region Events
        /// <summary>
        /// Receives hit points divided by the maximum after each damage event. When it is set, it
        /// replaces the lifebar update.
        /// </summary>
        public Action<float> OnHpRatioChanged { get; set; }
        /// <summary>
        /// Ids for the three special-action control events. They must stay distinct from the other
        /// ids handled in the _OnControlEvent switch.
        /// </summary>
        public const ushort e_axeAttack = 10;
        public const ushort e_stompAttack = 11;
        public const ushort e_healTotem = 12;
        #endregion

        // Common
        private CorruptedGuardianAttack _cgAttac;
        private CorruptedGuardianGeometry _guardGeo;

        #region Runtime

        public override void OnStartMaster()
        {
            base.OnStartMaster();
            _cgAttac = _minionAttack as CorruptedGuardianAttack;
        }

        public override void OnStartSlave()
        {
            base.OnStartSlave();
            _guardGeo = Geometry as CorruptedGuardianGeometry;
        }
        protected override void _OnControlEvent(int eventId, IEventData data)
        {
            base._OnControlEvent(eventId, data);
            switch (eventId)
            {
                case e_damageReceived:
                    if (OnHpRatioChanged != null)
                    {
                        // For example, 300 of 1000 hit points gives 0.3.
                        OnHpRatioChanged(_hitPoints / Parameters.hitpoints);
                    }
                    else if (_guardGeo)
                    {
                        _guardGeo.lifebar.UpdateLevel(_hitPoints / Parameters.hitpoints);
                    }
                    break;
                case e_axeAttack:
                    _guardGeo.PlayAxeAttack();
                    break;
                case e_stompAttack:
                    _guardGeo.PlayStompAttack();
                    break;
                case e_healTotem:
                    _guardGeo.PlayBattleCry();
                    break;
            }
        }
        #endregion
        
        #region Locomotion animations
        public void BeginStompAttack()
        {
            _controlEventsChannel.TriggerEvent(e_stompAttack);
        }

        public void BeginAxeAttack()
        {
            _controlEventsChannel.TriggerEvent(e_axeAttack);
        }

        public void BeginHealTotemSpawn()
        {
            _controlEventsChannel.TriggerEvent(e_healTotem);
        }
        #endregion

        public void ThrowAxe()
        {
            if (isMaster)
            {
                _cgAttac.ThrowAxe();
            }
        }

        public void StompHit()
        {
            if (isMaster)
            {
                _cgAttac.StompHit();
            }
        }

        /// <summary>
        /// Adds the heal and clamps the result to 0 through the maximum, so 990 + 20 with a maximum
        /// of 1000 gives 1000. Ignored unless the actor is Alive.
        /// </summary>
        public void HealTick(float ammount)
        {
            if (State == States.Alive)
            {
                HitPoints = Mathf.Clamp(HitPoints + ammount, 0, Parameters.hitpoints);
            }
        }
    }
}
