/*
 * Carries a hero's input to the Bolt network and turns replicated state back into avatar events.
 * On the controlling side, TriggerEvent collects avatar events into an input state. PollState
 * packs that state, plus the hero's local transform and combo phase, into a
 * VikingControllerCommand, queues it on the entity and clears the one-shot inputs. SetState
 * applies a received command to the entity's transform and Bolt state. The state callbacks wired
 * in Setup then turn those changes into events passed through _EventResponse to listeners added
 * with AddListener, and Update resends the current movement each frame.
 */
using Bolt;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace TalviNix
{
    public class PhotonHeroController: PhotonPlayerController, IEventsRelayChannel
    {
        /// <summary>
        /// Input gathered between polls. ResetState clears the attack flags and evade after each
        /// command but keeps movement, so the last reported velocity goes out again until a new
        /// VelocityUpdate arrives.
        /// </summary>
        HeroController.InputState _inputState = new HeroController.InputState();

        HeroController _heroController;

        /// <summary>
        /// A single instance reused by every Update call, so the per-frame velocity event allocates
        /// nothing. A listener that keeps a reference will see its value change on the next frame.
        /// </summary>
        Vector2EventData _moveEventData = new Vector2EventData(Vector2.zero);

        Transform _transform;

        float _evadeSetTime;

        PhotonPlayerEntity _entity;

        /// <summary>
        /// Subscribes to the attack and evade triggers and to ComboPhase property changes, then
        /// stores the entity. _OnEvadeTrigger reads Evade from that stored entity, so Setup must
        /// run before any evade trigger fires.
        /// </summary>
        public override void Setup(PhotonPlayerEntity playerEntity)
        {
            playerEntity.state.OnPrimaryAttack += _OnPrimaryAttackChanged;
            playerEntity.state.OnSecondaryAttack += _OnSecondaryAttackChanged;
            playerEntity.state.OnSpecialAttack += _OnSpecialAttackChanged;
            playerEntity.state.OnEvadeTrigger += _OnEvadeTrigger;

            playerEntity.state.AddCallback("ComboPhase", _OnComboPhaseChanged);

            _transform = playerEntity.transform;
            _entity = playerEntity;
        }

        public override void PollState()
        {
            // Resolves the hero controller on the first poll and caches it. This requires the
            // relay's player entity to be a HeroPlayer whose AvatarState is a HeroAvatarState.
            if (_heroController == null)
            {
                var heroPlayer = ownerRelay.photonPlayer.playerEntity as HeroPlayer;
                _heroController = (heroPlayer.AvatarState as HeroAvatarState).Controller;
            }

            // Position and rotation are taken in the controller's local space. The combo phase
            // comes from the controller itself rather than from the input state.
            var cmd = VikingControllerCommand.Create();
            cmd.Position = _heroController.transform.localPosition;
            cmd.Rotation = _heroController.transform.localRotation;
            cmd.PrimaryAttack = _inputState.primaryAttack;
            cmd.SecondaryAttack = _inputState.secondaryAttack;
            cmd.SpecialAttack = _inputState.specialAttack;
            cmd.Movement = _inputState.movement;
            cmd.Evade = _inputState.evade;
            cmd.ComboPhase = _heroController.ComboPhase;

            ownerRelay.photonPlayer.entity.QueueInput(cmd);

            // Clears the one-shot inputs after queuing, so a single attack or evade goes out in
            // exactly one command. Without it every later poll would repeat the attack.
            ResetState();
        }

        public override void ResetState()
        {
            base.ResetState();
            _inputState.primaryAttack = false;
            _inputState.secondaryAttack = false;
            _inputState.specialAttack = false;
            _inputState.evade = Vector2.zero;
            _inputState.comboPhase = 0;
        }
        /// <summary>
        /// Expects a VikingControllerCommand; any other Command type makes the cast throw
        /// InvalidCastException.
        /// </summary>
        public override void SetState(Command command)
        {
            VikingControllerCommand cmd = (VikingControllerCommand)command;

            ownerRelay.photonPlayer.transform.SetPositionAndRotation(cmd.Input.Position, cmd.Input.Rotation);

            // Each true flag fires the matching Bolt trigger, which in turn raises the handler
            // subscribed in Setup on this peer.
            if (cmd.Input.PrimaryAttack)
                ownerRelay.photonPlayer.state.PrimaryAttack();

            if (cmd.Input.SecondaryAttack)
                ownerRelay.photonPlayer.state.SecondaryAttack();

            if (cmd.Input.SpecialAttack)
                ownerRelay.photonPlayer.state.SpecialAttack();

            // A zero evade vector means no evade this tick. Evade is assigned before the trigger
            // fires, so _OnEvadeTrigger reads the new direction.
            if (cmd.Input.Evade != Vector3.zero)
            {
                ownerRelay.photonPlayer.state.Evade = cmd.Input.Evade;
                ownerRelay.photonPlayer.state.EvadeTrigger();
            }

            ownerRelay.photonPlayer.state.Movement = cmd.Input.Movement;
            ownerRelay.photonPlayer.state.ComboPhase = cmd.Input.ComboPhase;
        }
        /// <summary>
        /// Every frame republishes the replicated movement as a VelocityUpdate event, so listeners
        /// get a velocity even on peers that did not produce the input.
        /// </summary>
        public override void Update()
        {
            base.Update();
            _moveEventData.value = ownerRelay.photonPlayer.state.Movement;
            _EventResponse((int)HeroAvatar.AvatarEvent.VelocityUpdate, _moveEventData);
        }

        /// <summary>
        /// Raises the event only once ownerRelay is set, since it reads the combo phase through the
        /// relay's player state.
        /// </summary>
        void _OnComboPhaseChanged()
        {
            if ((ownerRelay != null))
                _EventResponse((int)HeroAvatar.AvatarEvent.ComboPhase, new IntEventData (ownerRelay.photonPlayer.state.ComboPhase));
        }

        /// <summary>
        /// Bolt triggers carry no value, so every attack event reports true.
        /// </summary>
        void _OnPrimaryAttackChanged()
        {
            _EventResponse((int)HeroAvatar.AvatarEvent.PrimaryAttack, BoolEventData.c_True);
        }

        void _OnSecondaryAttackChanged()
        {
            _EventResponse((int)HeroAvatar.AvatarEvent.SecondaryAttack, BoolEventData.c_True);
        }

        void _OnSpecialAttackChanged()
        {
            _EventResponse((int)HeroAvatar.AvatarEvent.SpecialAttack, BoolEventData.c_True);
        }

        void _OnEvadeTrigger()
        {
            _EventResponse((int)HeroAvatar.AvatarEvent.Evade, new Vector2EventData(_entity.state.Evade));
        }

        /// <summary>
        /// Records avatar events into _inputState for the next PollState. The event data must be
        /// the type matched to the id, or the cast yields null and reading value throws. Unlisted
        /// ids are ignored, and the method always returns false.
        /// </summary>
        public override bool TriggerEvent(int eventId, IEventData eventData, int destination)
        {
            switch ((HeroAvatar.AvatarEvent)eventId)
            {
                case HeroAvatar.AvatarEvent.VelocityUpdate:
                    _inputState.movement = (eventData as Vector2EventData).value;
                    break;
                case HeroAvatar.AvatarEvent.PrimaryAttack:
                    _inputState.primaryAttack = (eventData as BoolEventData).value;
                    break;
                case HeroAvatar.AvatarEvent.SecondaryAttack:
                    _inputState.secondaryAttack = (eventData as BoolEventData).value;
                    break;
                case HeroAvatar.AvatarEvent.SpecialAttack:
                    _inputState.specialAttack = (eventData as BoolEventData).value;
                    break;
                case HeroAvatar.AvatarEvent.Evade:
                    _inputState.evade = (eventData as Vector2EventData).value;
                    break;
            }

            return false;
        }
    }
    /// <summary>
    /// Base controller whose virtual members do nothing by default. Only the two-argument listener
    /// pair and _EventResponse move events; the sender-id overloads and SendToController do nothing
    /// or return false.
    /// </summary>
    public class PhotonPlayerController: IEventsRelayChannel
    {
        public PhotonPlayerEventsRelay ownerRelay;

        /// <summary>
        /// Returns null for any faction other than BOSS or HERO, so callers must check the result.
        /// </summary>
        static public PhotonPlayerController Create(PlayerFaction faction)
        {
            switch (faction)
            {
                case PlayerFaction.BOSS:
                    return new PhotonBossController();
                case PlayerFaction.HERO:
                    return new PhotonHeroController();
            }

            return null;
        }

        public virtual void Setup(PhotonPlayerEntity playerEntity) 
        { 

        }

        public virtual void PollState() { }
        public virtual void ResetState() { }
        public virtual void ResetMaster() { }
        public virtual void SetState(Command cmd) { }
        public virtual void ApplyState() { }
        public virtual void Update() { }

        public virtual void TriggerAction(int id) { }
        public virtual bool TriggerEvent (int eventId, IEventData eventData, int destination) 
        {
            return false;
        }

        public bool SendToController(int eventId, int dataId, IEventData eventData = null, int destinationGroup = -1)
        {
            return false;
        }

        public void AddListener(System.Action<int, IEventData> callback)
        {
            _OnEvent += callback;
        }

        public void RemoveListener(System.Action<int, IEventData> callback)
        {
            _OnEvent -= callback;
        }

        public bool TriggerEvent(int eventId, int senderid, IEventData eventData, int destination)
        {
            return false;
        }

        public void EventResponse(int eventId, int senderId, IEventData data)
        {

        }

        public void AddListener(System.Action<int, int, IEventData> callback)
        {

        }

        public void RemoveListener(System.Action<int, int, IEventData> callback)
        {

        }

        /// <summary>
        /// Invokes every callback added through AddListener; with none registered nothing happens.
        /// </summary>
        protected void _EventResponse (int eventId, IEventData data)
        {
            if (_OnEvent != null)
                _OnEvent(eventId, data);
        }

        protected System.Action<int, IEventData> _OnEvent;
    }
}
