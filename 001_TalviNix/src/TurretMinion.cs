/*
 * Stationary player-owned turret whose shots and power state travel between peers as control
 * events. The master sets PowerStatus and calls Shoot. Each raises an event whose handler, on
 * every peer, either plays the firing animation or stores the power flag and toggles the
 * out-of-range indicator. Fire control can only be changed on the master. On death the master
 * stops the attack and has the spawner, or the actor itself, remove it after two seconds, while
 * every peer plays the death animation.
 */
using TalviNix.Utils;
using UdpKit;
using UnityEngine;

namespace TalviNix
{
    //----------------------------------------------------------------------------------------------
    public class TurretMinion : Minion, IColorable
    {

        /// <summary>
        /// Control event ids handled in _OnControlEvent; e_powerStatus carries a BoolEventData
        /// payload.
        /// </summary>
        public const int e_shoot = 10;
        public const int e_powerStatus = 11;

        //--- Private vars. -------------------------------------------------------------------------
        private Color colorableColor;
        private bool _fireControlActive = false;
        private bool _powerStatus = false;

        //--- Public vars. --------------------------------------------------------------------------
        [HideInInspector]
        public TurretMinionGeometry minionGeometry;

        //--- Overrides -----------------------------------------------------------------------------
        public override float AttackSpeedMultiplier
        {
            get { return base.AttackSpeedMultiplier; }
            set
            {
                // Writes the backing field directly and pushes the value to the turret geometry's
                // attack animation speed.
                _attackSpeedMultiplier = value;
                ((TurretMinionGeometry)this.Geometry).SetAttackAnimSpeed(value);
            }
        }

        public Color ColorableColor
        {
            get { return colorableColor; }
            set 
            { 
                colorableColor = value;

                // Before OnStartSlave caches the geometry, or when there is no helper, the colour
                // is only stored.
                if (minionGeometry == null)
                {
                    return;
                }

                if (minionGeometry.playerColorMaterialHelper == null)
                {
                    return;
                }

                minionGeometry.playerColorMaterialHelper.ColorSetup(colorableColor);
            }
        }

        public bool FireControlActive
        {
            get { return _fireControlActive; }
            set
            {
                // Non-master peers ignore writes, so only the master's flag gates Shoot.
                if (!isMaster)
                {
                    return;
                }

                _fireControlActive = value;
            }
        }

        public bool PowerStatus
        {
            get { return _powerStatus; }
            set
            {
                // Unchanged values raise no event, so the attack's per-shot updates only fire it
                // on transitions.
                if (_powerStatus == value)
                {
                    return;
                }

                _powerStatus = value;
                _controlEventsChannel.TriggerEvent(e_powerStatus, value ? BoolEventData.c_True : BoolEventData.c_False);
            }
        }

        //--- Overrides -----------------------------------------------------------------------------
        public override void OnInitialize()
        {
            base.OnInitialize();

        }

        public override void OnStartMaster()
        {
            base.OnStartMaster();
            _fireControlActive = true;
            // The damage receiver is attributed to the turret itself and takes the team of its
            // attack target.
            this.DmgReceiver.OwnerId = Id;
            this.DmgReceiver.TeamId = _actorAttackTarget.GetTeamId();
        }

        public override void OnStartSlave()
        {
            base.OnStartSlave();
            minionGeometry = Geometry as TurretMinionGeometry;

            PlayerEntity player = PlayerEntity.GetPlayerEntity(ownerId);
            if (player)
            {
                ColorableColor = player.character.RoomPlayer.Description.color;
            }
        }

        protected override void OnDestroyActor()
        {
            base.OnDestroyActor();
            // Setting Dead routes through _OnStateChanged, which schedules removal on the master.
            State = States.Dead;
        }

        protected override void _OnControlEvent(int eventId, IEventData data)
        {
            base._OnControlEvent(eventId, data);

            switch (eventId)
            {
                case e_shoot:
                    // Plays the attack animation; the animation's Attack event later calls back
                    // into the attack component on the master.
                    minionGeometry.Attack();
                    break;

                case e_powerStatus:
                    // Sets the field directly rather than through the setter, so handling the
                    // event cannot raise it again; the indicator shows while unpowered.
                    _powerStatus = ((BoolEventData)data).value;
                    ((TurretMinionGeometry)_geometry).SetOutOfRangeIndicator(!_powerStatus);
                    break;
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
        }

        //--- Protected methods ---------------------------------------------------------------------
        public void Shoot()
        {
            // Ignored until OnStartMaster enables fire control, so peers that are not master never
            // raise the shoot event.
            if (_fireControlActive)
            {
                _controlEventsChannel.TriggerEvent(e_shoot);
            }
        }

        protected override void _SetupAttackTarget()
        {
            _actorAttackTarget = GetComponent<ActorAttackTarget>();
            if (_actorAttackTarget != null)
            {
                _actorAttackTarget.Setup(this, DmgReceiver);
            }
        }

        protected override void _OnHitpointsVarChanged(float hp)
        {
            // Fraction of hit points left, e.g. 30 of 120 gives 0.25 for the lifebar.
            if ((this.Geometry as TurretMinionGeometry).lifebar != null)
            {
                (this.Geometry as TurretMinionGeometry).lifebar.UpdateLevel(this.HitPoints / this.MaxHitPoints);
            }
        }

        protected override void _OnSelectedAttackChanged(int attackId)
        {
            // no animations or attacks supported
        }

        protected override void _OnAttackPhaseChanged(int phase)
        {
            // no animations or attacks supported
        }

        protected override void _OnMovingChanged(bool isMoving)
        {
            // no animations or attacks supported
        }

        protected override void _OnStateChanged(States state)
        {
            // Dead and Destroyed are handled here without calling the base; other states fall
            // through to the base handler.
            switch (_state)
            {
                case States.Dead:
                case States.Destroyed:
                    // interactions with the minion can end here
                    if (isMaster)
                    {
                        if (_minionAttack != null)
                            _minionAttack.Stop();

                        // With a spawner the minion is removed through it; otherwise the actor
                        // destroys itself. Both happen after 2 seconds.
                        if(spawner)
                        {
                            spawner.RemoveMinion(this, 2f);
                        }
                        else
                        {
                            DestroyActor(2f);
                        }
                    }

                    (this.Geometry as TurretMinionGeometry).Death();
                    break;

                default:
                    base._OnStateChanged(state);
                    break;
            }
        }
    }
}
