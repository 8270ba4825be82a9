/*
 * Bridges the boss avatar and its Bolt network entity in both directions. PollState reads the
 * boss's local transform, its target and the attack flags gathered by TriggerEvent. It packs them
 * into one of three command types, chosen by the BossGeometry sync flags, queues the command and
 * clears the flags. SetState unpacks a command of the same type onto the networked state: it fires
 * the attack triggers and copies the target plus the movement or root-bone data. The state
 * callbacks registered in Setup then push those changes back to the avatar through _EventResponse,
 * or straight into BossGeometry for the root-bone pose.
 */
using UnityEngine;

namespace TalviNix
{
    public class PhotonBossController : PhotonPlayerController, IEventsRelayChannel
    {
        /// <summary>
        /// Set lazily from BossController.instance on the first PollState, not in Setup.
        /// </summary>
        BossController            _bossController;

        /// <summary>
        /// One-shot flags set by TriggerEvent and cleared by ResetState after each PollState, so
        /// each raised flag goes into only the next queued command.
        /// </summary>
        bool                            _primaryAttack;
        bool                            _secondaryAttack;
        bool                            _specialAttack;
        bool                            _specialPrimaryTrigger;
        bool                            _specialSecTrigger;

        Transform                       _transform;

        /// <summary>
        /// One instance is reused for every MovementUpdate event; its value is overwritten from
        /// state.Movement before each send.
        /// </summary>
        Vector2EventData                _velocityEventData          = new Vector2EventData(Vector2.zero);
        /// <summary>
        /// Last movement from the avatar, with x as turn and y as velocity. ResetState does not
        /// clear it, so the syncMovement command repeats it until a new MovementUpdate arrives.
        /// </summary>
        Vector2                         _velocityData;

        /// <summary>
        /// Reused for every TargetPos event and refilled from state.Target each time.
        /// </summary>
        Vector3EventData                _targetEventData            = new Vector3EventData(Vector3.zero);

        /// <summary>
        /// The property callbacks for Target, GeometryRotation, GeometryPosition and Movement run
        /// when those networked values change. The attack handlers turn each state trigger into an
        /// avatar event. Nothing here unsubscribes.
        /// </summary>
        public override void Setup(PhotonPlayerEntity playerEntity)
        {
            _transform                  = playerEntity.transform;
            playerEntity.state.AddCallback("Target", _OnTargetChanged);
            playerEntity.state.OnPrimaryAttack                      += _OnPrimaryAttack;
            playerEntity.state.OnSecondaryAttack                    += _OnSecondaryAttack;
            playerEntity.state.OnSpecialAttack                      += _OnSpecialAttack;
            playerEntity.state.OnSpecialPrimaryTrigger              += _OnSpecialAttackTrigger;
            playerEntity.state.OnSpecialSecondaryTrigger            += _OnSpecialAttackSecTrigger;
            playerEntity.state.AddCallback("GeometryRotation", _OnGeomRotationChanged);
            playerEntity.state.AddCallback("GeometryPosition", _OnGeomPositionChanged);
            playerEntity.state.AddCallback("Movement", _OnMovementChanged);
        }

        public override void PollState()
        {
            // Fetched on first use and cached; later polls reuse it.
            if (_bossController == null)
            {
                _bossController             = BossController.instance;
            }

            // The two geometry flags are checked in this order, so with both set, syncMovement
            // wins and no root-bone data is sent. SetState tests them in the same order, which
            // keeps its cast matched to the command built here.
            if (((BossGeometry)ownerRelay.avatarState.avatar.Geometry).syncMovement)            // In case we need to sync boss movement 
            {
                // Movement variant: also packs _velocityData. For example, (0.5, 2) becomes Turn
                // 0.5 and Velocity 2, which SetState rebuilds into state.Movement (0.5, 2).
                var cmd                     = BossControllerCommandMovement.Create();
                cmd.Position                = _bossController.transform.localPosition;
                cmd.Rotation                = _bossController.transform.localRotation;
                cmd.Target                  = _bossController.TargetPosition;
                cmd.PrimaryAttack           = _primaryAttack;
                cmd.SecondaryAttack         = _secondaryAttack;
                cmd.SpecialAttack           = _specialAttack;
                cmd.SpecialPrimaryTrigger   = _specialPrimaryTrigger;
                cmd.SpecialSecondaryTrigger = _specialSecTrigger;
                cmd.Turn                    = _velocityData.x;
                cmd.Velocity                = _velocityData.y;

                ownerRelay.photonPlayer.entity.QueueInput(cmd);
            }
            else if (((BossGeometry)ownerRelay.avatarState.avatar.Geometry).syncRootBone)       // In case we need to sync Geom movement (Limb test)
            {
                // Root-bone variant: adds the geometry root bone's local pose so SetState can copy
                // it into GeometryRotation and GeometryPosition.
                var cmd                     = BossControllerCommandExt.Create();
                cmd.Position                = _bossController.transform.localPosition;
                cmd.Rotation                = _bossController.transform.localRotation;
                cmd.Target                  = _bossController.TargetPosition;
                cmd.PrimaryAttack           = _primaryAttack;
                cmd.SecondaryAttack         = _secondaryAttack;
                cmd.SpecialAttack           = _specialAttack;
                cmd.SpecialPrimaryTrigger   = _specialPrimaryTrigger;
                cmd.SpecialSecondaryTrigger = _specialSecTrigger;
                cmd.GeometryRotation        = ownerRelay.avatarState.avatar.Geometry.rootBone.localRotation;
                cmd.GeometryPosition        = ownerRelay.avatarState.avatar.Geometry.rootBone.localPosition;

                ownerRelay.photonPlayer.entity.QueueInput(cmd);
            }
            else
            {
                // Base variant: transform, target and attack flags only.
                var cmd                     = BossControllerCommand.Create();
                cmd.Position                = _bossController.transform.localPosition;
                cmd.Rotation                = _bossController.transform.localRotation;
                cmd.Target                  = _bossController.TargetPosition;
                cmd.PrimaryAttack           = _primaryAttack;
                cmd.SecondaryAttack         = _secondaryAttack;
                cmd.SpecialAttack           = _specialAttack;
                cmd.SpecialPrimaryTrigger   = _specialPrimaryTrigger;
                cmd.SpecialSecondaryTrigger = _specialSecTrigger;

                ownerRelay.photonPlayer.entity.QueueInput(cmd);
            }

            // Clears the attack flags after they are queued, so the next poll sends false unless
            // TriggerEvent raises them again.
            ResetState();
        }

        /// <summary>
        /// Applies a queued command to the networked entity in order: transform first, then one
        /// state trigger per true flag, then the target and the variant's extra data. The explicit
        /// cast assumes the command was built by the matching PollState branch; a command of
        /// another type throws InvalidCastException.
        /// </summary>
        public override void SetState(Bolt.Command command)
        {
            if (((BossGeometry)ownerRelay.avatarState.avatar.Geometry).syncMovement)
            {
                var cmd = (BossControllerCommandMovement)command;
                ownerRelay.photonPlayer.transform.SetPositionAndRotation(cmd.Input.Position, cmd.Input.Rotation);
                // Each true flag fires its state trigger, which reaches the handlers from Setup
                // and returns to the avatar as a BossAvatar event.
                if (cmd.Input.PrimaryAttack)
                {
                    ownerRelay.photonPlayer.state.PrimaryAttack();
                }
                if (cmd.Input.SecondaryAttack)
                {
                    ownerRelay.photonPlayer.state.SecondaryAttack();
                }
                if (cmd.Input.SpecialAttack)
                {
                    ownerRelay.photonPlayer.state.SpecialAttack();
                }
                if (cmd.Input.SpecialPrimaryTrigger)
                {
                    ownerRelay.photonPlayer.state.SpecialPrimaryTrigger();
                }
                if (cmd.Input.SpecialSecondaryTrigger)
                {
                    ownerRelay.photonPlayer.state.SpecialSecondaryTrigger();
                }

                // Changes to these properties reach _OnTargetChanged and _OnMovementChanged, which
                // forward them to the avatar.
                ownerRelay.photonPlayer.state.Target                = cmd.Input.Target;
                ownerRelay.photonPlayer.state.Movement              = new Vector2(cmd.Input.Turn, cmd.Input.Velocity);
            }
            else if (((BossGeometry)ownerRelay.avatarState.avatar.Geometry).syncRootBone)       // In case geom sync
            {
                var cmd = (BossControllerCommandExt)command;
                ownerRelay.photonPlayer.transform.SetPositionAndRotation(cmd.Input.Position, cmd.Input.Rotation);
                if (cmd.Input.PrimaryAttack)
                {
                    ownerRelay.photonPlayer.state.PrimaryAttack();
                }
                if (cmd.Input.SecondaryAttack)
                {
                    ownerRelay.photonPlayer.state.SecondaryAttack();
                }
                if (cmd.Input.SpecialAttack)
                {
                    ownerRelay.photonPlayer.state.SpecialAttack();
                }
                if (cmd.Input.SpecialPrimaryTrigger)
                {
                    ownerRelay.photonPlayer.state.SpecialPrimaryTrigger();
                }
                if (cmd.Input.SpecialSecondaryTrigger)
                {
                    ownerRelay.photonPlayer.state.SpecialSecondaryTrigger();
                }

                ownerRelay.photonPlayer.state.Target                = cmd.Input.Target;
                // Changes here reach _OnGeomRotationChanged and _OnGeomPositionChanged, which hand
                // the pose to BossGeometry.
                ownerRelay.photonPlayer.state.GeometryRotation      = cmd.Input.GeometryRotation;
                ownerRelay.photonPlayer.state.GeometryPosition      = cmd.Input.GeometryPosition;
            }
            else
            {
                var cmd = (BossControllerCommand)command;
                ownerRelay.photonPlayer.transform.SetPositionAndRotation(cmd.Input.Position, cmd.Input.Rotation);
                if (cmd.Input.PrimaryAttack)
                {
                    ownerRelay.photonPlayer.state.PrimaryAttack();
                }
                if (cmd.Input.SecondaryAttack)
                {
                    ownerRelay.photonPlayer.state.SecondaryAttack();
                }
                if (cmd.Input.SpecialAttack)
                {
                    ownerRelay.photonPlayer.state.SpecialAttack();
                }
                if (cmd.Input.SpecialPrimaryTrigger)
                {
                    ownerRelay.photonPlayer.state.SpecialPrimaryTrigger();
                }
                if (cmd.Input.SpecialSecondaryTrigger)
                {
                    ownerRelay.photonPlayer.state.SpecialSecondaryTrigger();
                }

                ownerRelay.photonPlayer.state.Target = cmd.Input.Target;
            }
            
        }


        /// <summary>
        /// Runs the base reset first, then drops the five attack flags; _velocityData is kept.
        /// </summary>
        public override void ResetState()
        {
            base.ResetState();

            _primaryAttack          = false;
            _secondaryAttack        = false;
            _specialAttack          = false;
            _specialPrimaryTrigger  = false;
            _specialSecTrigger      = false;

        }

        /// <summary>
        /// Id 0 fires the primary attack trigger on the networked state directly, after the base
        /// handling; other ids get only the base handling.
        /// </summary>
        public override void TriggerAction(int id)
        {
            base.TriggerAction(id);
            if (id == 0)            ownerRelay.photonPlayer.state.PrimaryAttack();
        }

        void _OnPrimaryAttack()             {  _EventResponse((int)BossAvatar.AvatarEvent.PrimaryAttack, BoolEventData.c_True);    }            // Triggers exist only on server, we send it first to relay, and construct a command from there to clients
        void _OnSecondaryAttack()           {  _EventResponse((int)BossAvatar.AvatarEvent.SecondaryAttack, BoolEventData.c_True);  }
        void _OnSpecialAttack()             {  _EventResponse((int)BossAvatar.AvatarEvent.SpecialAttack, BoolEventData.c_True);    }
        void _OnSpecialAttackTrigger()      {  _EventResponse((int)BossAvatar.AvatarEvent.SpecialAttackPrimaryTrigger, BoolEventData.c_True); }
        void _OnSpecialAttackSecTrigger()   {  _EventResponse((int)BossAvatar.AvatarEvent.SpecialAttackSecondaryTrigger, BoolEventData.c_True);    }
        /// <summary>
        /// Returns early while there is no owner relay; otherwise copies the networked target into
        /// the shared event data and sends it as TargetPos.
        /// </summary>
        void _OnTargetChanged()
        {
            if (ownerRelay == null) return;
            _targetEventData.value = ownerRelay.photonPlayer.state.Target;
            _EventResponse((int)BossAvatar.AvatarEvent.TargetPos, _targetEventData);
        }

        /// <summary>
        /// The root-bone pose goes straight into BossGeometry rather than through _EventResponse.
        /// </summary>
        void _OnGeomRotationChanged() { if (ownerRelay == null) return; ((BossGeometry)ownerRelay.avatarState.avatar.Geometry).SetSyncRotation(ownerRelay.photonPlayer.state.GeometryRotation); }
        void _OnGeomPositionChanged() { if (ownerRelay == null) return; ((BossGeometry)ownerRelay.avatarState.avatar.Geometry).SetSyncPosition(ownerRelay.photonPlayer.state.GeometryPosition); }

        /// <summary>
        /// Forwards the networked Movement to the avatar as MovementUpdate, with x as turn and y as
        /// velocity.
        /// </summary>
        void _OnMovementChanged() 
        {
            if (ownerRelay == null) return;

            _velocityEventData.value = ownerRelay.photonPlayer.state.Movement;
            _EventResponse((int)BossAvatar.AvatarEvent.MovementUpdate, _velocityEventData); 
        }


        /// <summary>
        /// Receives events from the avatar and stores them for the next PollState. The five attack
        /// events set their flag from a BoolEventData, MovementUpdate stores the Vector2, and other
        /// ids are ignored. Always returns false.
        /// </summary>
        public override bool TriggerEvent(int eventId, IEventData eventData, int destination)
        {
            var avatarEvnt              = (BossAvatar.AvatarEvent)eventId;
            switch(avatarEvnt)
            {
                case BossAvatar.AvatarEvent.PrimaryAttack:                  _primaryAttack = (eventData as BoolEventData).value; break;
                case BossAvatar.AvatarEvent.SecondaryAttack:                _secondaryAttack = (eventData as BoolEventData).value; break;
                case BossAvatar.AvatarEvent.SpecialAttack:                  _specialAttack = (eventData as BoolEventData).value; break;
                case BossAvatar.AvatarEvent.SpecialAttackPrimaryTrigger:    _specialPrimaryTrigger = (eventData as BoolEventData).value; break;
                case BossAvatar.AvatarEvent.SpecialAttackSecondaryTrigger:  _specialSecTrigger = (eventData as BoolEventData).value; break;
                case BossAvatar.AvatarEvent.MovementUpdate:
                    var velocity        = eventData as Vector2EventData;
                    _velocityData       = velocity.value;
                    break;

            }

            return false;
        }
    }
}
