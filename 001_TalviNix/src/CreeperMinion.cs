/*
 * Drives a melee minion that builds rage from hits and over time, turns full rage into a fire
 * attack, and can be stunned by heavy rage or critical hits. Rage, fire-attack and stun changes
 * travel as control events: the master raises them on the control channel and _OnControlEvent
 * applies them, updating the geometry and, on the master, starting or stopping the attack in
 * CreeperMinionAttack. OnReceiveDamage counts stun damage, and the master's Update turns that
 * count into stun state. On a resync request the master re-sends a running fire attack.
 */
using TalviNix.Assets;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;

namespace TalviNix
{
    public class CreeperMinion : MeleeMinion
    {
        /// <summary>
        /// Control event ids handled in _OnControlEvent; e_rageGain carries a FloatEventData and
        /// the other two carry a BoolEventData.
        /// </summary>
        public const int e_rageGain = 0x6;
        public const int e_fireAttack = 0x7;
        public const int e_stun = 0x8;
        
        /// <summary>
        /// Reused payload for rage events. It is created only in OnStartMaster, so the master-only
        /// CreeperRage setter depends on that having run.
        /// </summary>
        private FloatEventData _rageEventData;
        
        private float _creeperRage;
        private bool _fireAttack;

        private bool _stunned;
        private float _stunTime;
        private float _stunDamageRecived;
        
        public CreeperMinionParameters CreeperParams { get; protected set; }

        public float CreeperRage
        {
            get
            {
                return _creeperRage;
            }
            // Setting does not change _creeperRage directly. On the master the new value is sent
            // as an e_rageGain event, and the stored value changes when that event is handled. On
            // other copies the assignment is ignored.
            set
            {
                if (isMaster)
                {
                    _rageEventData.value = value;
                    _controlEventsChannel.TriggerEvent(e_rageGain, _rageEventData);
                }
            }
        }

        /// <summary>
        /// Animation callback; only the master forwards it, matching the master-only start of the
        /// fire attack.
        /// </summary>
        public void OnAnimFireStart()
        {
            if (isMaster)
            {
                (MinionAttack as CreeperMinionAttack).OnAnimFireStart();
            }
        }

        public override void OnStartMaster()
        {
            base.OnStartMaster();
            
            _rageEventData = new FloatEventData(0);

            // Answers resync requests; the callback is removed again in OnDestroy.
            GameManagers.Events.RegisterCallback("ResReq", _OnResyncReq);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Events may already be gone during teardown, hence the null check.
            if (GameManagers.Events != null)
            {
                GameManagers.Events.UnregisterCallback("ResReq", _OnResyncReq);
            }
        }

        /// <summary>
        /// Only a running fire attack is repeated; an inactive state is not re-sent.
        /// </summary>
        private void _OnResyncReq(IEventData evData)
        {
            if (_fireAttack)
            {
                SyncFireAttackState(_fireAttack);
            }
        }

        public override void OnInitialize()
        {
            base.OnInitialize();

            CreeperParams = MatchMode.Parameters.GetMinion(parameters.name) as CreeperMinionParameters;
        }

        protected override void _OnControlEvent(int eventId, IEventData data)
        {
            base._OnControlEvent(eventId, data);
          
            if (eventId == e_rageGain)
            {
                var rgd = data as FloatEventData;
                if (rgd != null)
                {
                    // Clamped to 0..maxCreeperRage. With a max of 100, a value of 130 is stored as
                    // 100 and the belly is drawn at full size 1.0.
                    _creeperRage = Mathf.Clamp(rgd.value, 0, CreeperParams.maxCreeperRage);
                }
                (Geometry as CreeperMinionGeometry).SetBellySize(_creeperRage / CreeperParams.maxCreeperRage, true);
                
                // Full rage is consumed on the master: the local value drops to 0 without a new
                // event, and the fire attack coroutine starts.
                if (isMaster && _creeperRage >= CreeperParams.maxCreeperRage)
                {
                    _creeperRage = 0;
                    (MinionAttack as CreeperMinionAttack).InitiateFireAttack();
                }
            }
            else if (eventId == e_fireAttack)
            {
                var rgd = data as BoolEventData;
                if (rgd != null)
                {
                    (Geometry as CreeperMinionGeometry).EnableFireAttack(rgd.value);
                    _fireAttack = rgd.value;
                }
            }
            else if (eventId == e_stun)
            {
                var rgd = data as BoolEventData;
                if (rgd != null)
                {
                    (Geometry as CreeperMinionGeometry).TakeStun(rgd.value);
                    // Halves rage on both stun start and stun end. The setter only acts on the
                    // master, which then broadcasts the halved value.
                    CreeperRage /= 2;

                    if (isMaster)
                    {
                        // The nav agent is off for the stun and back on when it ends; the start of
                        // a stun also cuts any running fire attack.
                        _agent.enabled = !rgd.value;
                        if (rgd.value)
                        {
                            (MinionAttack as CreeperMinionAttack).StopFireAttack();
                        }
                        
                    }
                }
            }
        }

        public override void OnStartSlave()
        {
            base.OnStartSlave();
            // Non-master copies drop their NavMeshAgent and DamageReceiver, so they neither path
            // nor take hits themselves.
            if (!isMaster)
            {
                _agent = gameObject.GetComponent<NavMeshAgent>();
                Destroy(_agent);

                DamageReceiver dmgReceiver = GetComponent<DamageReceiver>();
                if (dmgReceiver)
                {
                    Destroy(dmgReceiver);
                }

                _parameters = MatchMode.Parameters.GetMinion(parameters.name);
            }
        }

        public override float OnReceiveDamage(EntityId owner, float value, DamageType type, HeroRageLevel rageLevel = HeroRageLevel.None)
        {
            // Check for stunnage
            if (!_stunned)
            {
                // Only rage and critical hits above minimumStunDamage count toward stun, and only
                // while not stunned. With a minimum of 20, hits of 30 and 15 add 30. The damage
                // itself always passes to the base handler.
                if (type == DamageType.RageAttack || type == DamageType.CriticalAttack)
                {
                    if (value > CreeperParams.minimumStunDamage)
                    {
                        _stunDamageRecived += value;
                    }
                }
            }
            
            return base.OnReceiveDamage(owner, value, type, rageLevel);
        }

        protected override void Update()
        {
            base.Update();
            // Stun state is decided on the master only and broadcast as e_stun.
            if (!isMaster) return;
            if (_stunned)
            {
                // Damage is not banked while stunned.
                _stunDamageRecived = 0;

                // Stun ends once stunDuration seconds have passed since it began.
                if ((_stunTime + CreeperParams.stunDuration) < Time.time)
                {
                    _stunned = false;
                    _controlEventsChannel.TriggerEvent(e_stun, BoolEventData.c_False);
                }
            }
            else
            {
                // A stun needs strictly more than totalStunDamage.
                if (_stunDamageRecived > CreeperParams.totalStunDamage)
                {
                    _stunned = true;
                    _stunTime = Time.time;
                    _stunDamageRecived = 0;
                    
                    _controlEventsChannel.TriggerEvent(e_stun, BoolEventData.c_True);
                }
                else
                {
                    // Poise recovers linearly and never drops below 0. With 50 banked, a
                    // poiseDamageDecayRate of 10 and a 0.5 s frame, 45 remains.
                    _stunDamageRecived = Mathf.Max(0f, _stunDamageRecived - CreeperParams.poiseDamageDecayRate * Time.deltaTime);
                }
            }
        }

        /// <summary>
        /// Broadcasts the state and also records it locally, so _OnResyncReq can repeat it.
        /// </summary>
        public void SyncFireAttackState(bool state)
        {
            _controlEventsChannel.TriggerEvent(e_fireAttack, state ? BoolEventData.c_True : BoolEventData.c_False);
            _fireAttack = state;
        }
    }
}
