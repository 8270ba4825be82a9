/*
 * Tracks a player avatar's life state and three resources (hit points, rage and cooldown) and
 * mirrors their changes to other peers through event relay channels. Property setters clamp a
 * value and skip equal values. The _Change methods then write the backing field and broadcast a
 * Resource or State event only when a coarse sync bucket moves or a boundary is reached.
 * _OnStateEvent handles those events on each peer by writing the fields directly and raising
 * OnResourceChanged or OnStateChanged. Hits reach ReceiveDamage from damage receivers on a
 * PlayerCollision object that is spawned the first time it is read. Lethal hits raise PlayerDeath
 * and _Die.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TalviNix.Inventory;

namespace TalviNix {

	/// <summary>
	/// Each instance adds itself to the static Instances list in Awake and removes itself in
	/// OnDestroy. The static instance field points at the one that most recently started as the
	/// local controller.
	/// </summary>
	public class AvatarState : Entity {
				
		public enum State {
			Alive,
			Dead
		}
		
		/// <summary>
		/// _OnStateEvent handles only HitPoints, Rage and Cooldown_Base. An update for
		/// Cooldown_Extra_0 or Cooldown_Extra_1 changes nothing there.
		/// </summary>
		public enum Resource {
			HitPoints,
			Rage,

			// for more cooldowns besides default
			Cooldown_Base,
			Cooldown_Extra_0,
			Cooldown_Extra_1
		}

		public enum ModifierCommands {
			Add,
			Remove,
			Refresh
		}

		/// <summary>
		/// Each value is cast to int and used as a channel id in _SetupEventsRelay, so reordering
		/// the entries changes those ids.
		/// </summary>
		public enum EventCategories {
			State,
			Avatar,
			Controller,
			Item,
			ItemEffect,
			Fx
		}

		/// <summary>
		/// These are cast to int as event ids on stateEventsChannel. Modifier is also given to
		/// ModifierStack as its command id in _AttachModifierStack.
		/// </summary>
		public enum StateEvents {
			State,
			Resource,
			Spawn,
			Upgrade,
			Collision,
			DamageReceivers,
			DamageMultiplier,
			DamagePriority,
			DamagePriorityReset,
			Invulnerability,
			Translate,
			Teleport,
			Incapacitate,
			Modifier,
			Result,
			LevelInitialise,
			EndGame,
			Synchronise
		}

		public PlayerEntity player;
		public Avatar avatar;

		public static AvatarState instance;

		#region static variable and properties
		/// <summary>
		/// Created by the first Awake, so Instances returns null until at least one AvatarState has
		/// woken.
		/// </summary>
		static List<AvatarState> _instances;
		public static List<AvatarState> Instances { get { return _instances; } }
		#endregion

		#region public properties

		/// <summary>
		/// Reads through player, which Awake fetches, so this cannot be used before Awake has run.
		/// </summary>
		public AvatarConfiguration Config {
			get {
				return player.character.GameConfiguration;
			}
		}

		/// <summary>
		/// _OnStateEvent invokes this with the previous value it cached before overwriting the
		/// field, the new value and the maximum.
		/// </summary>
		public delegate void ResourceChangedHandler(AvatarState a, Resource r,float previousValue, float currentValue, float maxValue);
		public ResourceChangedHandler OnResourceChanged;

		public delegate void DamageReceivedHandler(EntityId attacker, float damage, DamageType type);
		public DamageReceivedHandler OnDamageReceived;
		
		public System.Action<AvatarState> OnStateChanged;

		/// <summary>
		/// All six channels stay null until _SetupEventsRelay runs from StartAsLocalPlayer or
		/// StartAsNonLocalPlayer.
		/// </summary>
		public IEventsRelayChannel stateEventsChannel;
		public IEventsRelayChannel avatarEventsChannel;
		public IEventsRelayChannel controllerEventsChannel;
		public IEventsRelayChannel itemEventsChannel;
		public IEventsRelayChannel itemEffectEventsChannel;
		public IEventsRelayChannel fxEventsChannel;

		protected State _avatarState;
		public State CurrentState {
			get {
				return _avatarState;
			}
			protected set {
				if (_avatarState == value) {
					return;
				}

				_ChangeState(value);
			}
		}

		/// <summary>
		/// Holds the last broadcast hit points as a percentage rounded up. _ResyncRoutine sets it
		/// to -1, which no real percentage equals, to force a broadcast.
		/// </summary>
		protected int _hitPointsSyncPercent = 100;

		#region Health
		protected float _hitPoints = 100.0f;
		public float HitPoints {
			get {
				return _hitPoints;
			}
			set {
				// With a maximum of 100, setting 130 stores 100 and setting -5 stores 0. An
				// unchanged value returns before any broadcast.
				value = Mathf.Clamp(value,0.0f,MaxHitPoints);
				if(_hitPoints == value) {
					return;
				}

				_ChangeHitpoints(value);
			}
		}
		
		protected float _maxHitPoints = 100.0f;
		public float MaxHitPoints {
			get {
				return _maxHitPoints;
			}
			set {
				// Only the cap changes here. _hitPoints is not clamped and nothing is broadcast,
				// so a lower cap takes effect on the next HitPoints write.
				if (_maxHitPoints == value) {
					return;
				}

				_ChangeMaxHitpoints(value);
			}
		}

		protected float _timeOfDeath = 0.0f;
		#endregion

		#region RagePoints
		protected float _ragePoints = 0;
		/// <summary>
		/// An incoming Rage resource event overwrites this with the sender's maximum.
		/// </summary>
		public float maxRagePoints = 300f;
		public float minRagePoints = 100f;
		
		public float RagePoints {
			get {
				return _ragePoints;
			}
			set {
				// Clamped to the range 0 to maxRagePoints before comparing, so writing a negative
				// value stores 0.
				value = Mathf.Clamp(value,0.0f,maxRagePoints);
				if(_ragePoints == value) {
					return;
				}
				
				_ChangeRagepoints(value);
			}
		}

		protected int _ragePointsSyncPercent = 0;

		public bool IsRaging {
			get {
				// With the defaults (minimum 100, maximum 300), 99 is not raging and 100 is.
				// ConsumeRagepoints subtracts this same minimum.
				return RagePoints >= minRagePoints;
			}
		}
		#endregion

		#region Cooldown
		protected float _cooldownRemaining = 1;
		public float maxCooldown = 10.0f;

		public float CooldownRemaining {
			get {
				return _cooldownRemaining;
			}
			set {
				// With maxCooldown 10, setting 12 stores 10. An unchanged value does not
				// broadcast.
				value = Mathf.Clamp(value, 0, maxCooldown);
				if(_cooldownRemaining == value) {
					return;
				}
				
				_ChangeCoolodown(value);
			}
		}

		/// <summary>
		/// Buckets from _ChangeCoolodown range from 0 to 10, so 99 never matches one and the first
		/// cooldown change always broadcasts.
		/// </summary>
		protected int _cooldownSyncPercent = 99;		
		#endregion

		#region Damage Received
		public event DamageReceiver.OnDamagePremitigation OnDamagePremitigation {
			add {
				// The handler is removed before it is added, so repeated subscription leaves one
				// copy per receiver. Both accessors read PlayerCollision, which spawns the
				// collision object on first use.
				PlayerCollision.ToEachDamageReceiver(dr => { dr.OnDamagePremitigationCallback -= value; dr.OnDamagePremitigationCallback += value; });
			}

			remove {
				PlayerCollision.ToEachDamageReceiver(dr => dr.OnDamagePremitigationCallback -= value);
			}
		}

		#endregion

		/// <summary>
		/// _ChangeState and _ResyncRoutine reuse the state data object, and OnStartMaster allocates
		/// it. SetResult allocates the result data object on first use. The _Change resource
		/// methods build a new resource payload for every broadcast.
		/// </summary>
		protected AvatarStateEventData _avatarStateEventData;
		protected AvatarResourceEventData _avatarResourceEventData;
		protected AvatarStateResultEventData _avatarResultEventData;

		protected Events.EventData _eventData = new Events.EventData();
		protected Events.DeathEventData _deathEventData = new Events.DeathEventData();
		protected FloatEventData _hitPointsEventData = new FloatEventData(0);

		/// <summary>
		/// Holds the running resync so that a new request can stop it before starting another.
		/// </summary>
		Coroutine _resyncRoutine = null;
		
		#region AvatarItem
		/// <summary>
		/// Keyed by item id and null until the first AddItemEffect call.
		/// </summary>
		protected Dictionary<int,AvatarItemEffect> _itemEffects = null;
		public Dictionary<int,AvatarItemEffect> ItemEffects { get { return _itemEffects; } }
		#endregion

		#region Inventory
		IItemContainer _itemContainer = null;
		public IItemContainer Inventory {
			get { return _itemContainer; }
			set {
				_itemContainer = value;
			}
		}
		#endregion

		#region modifier
		/// <summary>
		/// _OnModifierValidation reads both fields. It refuses modifiers while _blockModifiers is
		/// set or while Time.time is below the stored time.
		/// </summary>
		protected bool _blockModifiers = false;
		protected float _soonestAcceptedModifierTime = 0.0f;
		#endregion
				
		protected System.Action<bool> OnToggleCollision;
		
		private PlayerCollision _playerCollision;
		public PlayerCollision PlayerCollision {
			get {
				// On first read with a prefab configured, this instantiates the prefab as a child
				// at the local origin. It stamps each damage receiver with owner, team and player,
				// and routes hits to ReceiveDamage and modifiers to ModifierStack.AddModifier.
				// Without a prefab it returns null on every read.
				if (_playerCollision == null && Config.playerCollision) {
					GameObject collisionGo = Instantiate(Config.playerCollision, transform);
					collisionGo.transform.localPosition = Vector3.zero;
					_playerCollision = collisionGo.GetComponent<PlayerCollision>();
					_playerCollision.owner = this;
					// register events on damage receivers
					_playerCollision.ToEachDamageReceiver(dr => {
						dr.OwnerId = Id;
						dr.TeamId = player.character.RoomPlayer.TeamId;
						dr.OnDamageReceivedCallback += ReceiveDamage;
						dr.Player = player;
						dr.playerCollision = _playerCollision;
						dr.OnModifierAddedCallback += ModifierStack.AddModifier;
					});

					// _playerCollision is already assigned at this point, so this nested property
					// read returns it rather than instantiating a second copy.
					_attackTarget = PlayerCollision.GetComponent<PlayerAttackTarget>();

					if(_attackTarget)
					{
						_attackTarget.Setup(this);
					}
				}
				
				return _playerCollision;
			}
		}

		/// <summary>
		/// Assigned only inside the PlayerCollision getter, so AttackTarget stays null until
		/// PlayerCollision has been read once.
		/// </summary>
		private PlayerAttackTarget _attackTarget;
		public PlayerAttackTarget AttackTarget
		{
			get
			{
				return _attackTarget;
			}
		}

		#endregion

		#region MonoBehaviour methods metthods
		protected override void Awake() {
			base.Awake();
			// ModifierStack and player are fetched here because later setup, such as Config,
			// _AttachModifierStack and the PlayerCollision wiring, reads them.
			ModifierStack = GetComponent<ModifierStack>();
			player = GetComponent<PlayerEntity>();
			if(_instances == null) {
				// create the list now because we're the first one to be created
				_instances = new List<AvatarState>();
			}

			_instances.Add(this);
			_cooldownSyncPercent = 99;
		}
		
		#endregion

		#region Initialization methods
		protected override void _Initialize() {
			// Base initialisation is deferred until the character finishes loading and the
			// callback runs.
			GameManagers.Characters.LoadCharacter(player.character, ()=> {
				base._Initialize();
			});

		}
		
		public override void OnStartController() {
			base.OnStartController();
			StartAsLocalPlayer();
		}
		
		public override void OnStartFollower() {
			base.OnStartFollower();
			StartAsNonLocalPlayer();
		}
		
		/// <summary>
		/// Called by OnStartController to set up controller network events from avatar
		/// </summary>
		/// 
		protected virtual void StartAsLocalPlayer() {
			// The local controller creates the channels but builds no visual Avatar and subscribes
			// to no avatar or item channels. The collider check below also triggers creation of
			// PlayerCollision.
			instance = this;
			_SetupEventsRelay();
			
			if (PlayerCollision.Colliders == null || PlayerCollision.Colliders.Count == 0) {
				Debug.LogError("Oops, no colliders on this player! " + gameObject.name);
			}
		}
		
		/// <summary>
		/// Called by OnStartFollower to set up controller network events from avatar
		/// </summary>
		/// 
		protected virtual void StartAsNonLocalPlayer() {
			_SetupEventsRelay();

			// Followers build the visual Avatar and feed it resource changes. Both avatar and
			// controller channel events go to _ReceiveAvatarEvents, and item events to the two
			// item handlers.
			avatar = Avatar.CreateAndAttachAvatar(player.character.GameConfiguration, transform, false);
			avatar.AvatarState = this;
			avatar.LoadAvatar(player.character.RoomPlayer.Faction);			
			OnResourceChanged += avatar.ResourceChangedHandler;
			avatarEventsChannel.AddListener(_ReceiveAvatarEvents);
			controllerEventsChannel.AddListener(_ReceiveAvatarEvents);
			itemEventsChannel.AddListener(_OnItemEvent);
			itemEffectEventsChannel.AddListener(_OnItemEffectEvent);
			
			if (GameHUD.Instance) {
				GameHUD.Instance.Register(this);
			}

			if (PlayerCollision.Colliders == null || PlayerCollision.Colliders.Count == 0) {
				Debug.LogError("Oops, no colliders on this player! " + gameObject.name);
			}
		}
		
		public override void OnStartSlave() {
			base.OnStartSlave();
		}

		public override void OnStartMaster() { 
			base.OnStartMaster();
			// these are lifetime properties, just allocate once and reuse
			_avatarStateEventData = new AvatarStateEventData();
			_avatarResourceEventData = new AvatarResourceEventData();

			// register for avatar state re-sync events
			if(GameManagers.Events != null) {
				// Other peers can request a full resend of this avatar's state with a "ResReq"
				// event. OnDestroy removes this registration on the master.
				GameManagers.Events.RegisterCallback("ResReq", _OnResyncReq);
			}
		}

		protected override void _AttachModifierStack() {
			ModifierStack.OwnerEntity = this;
			// Modifier operations travel on the state channel under the Modifier event id, gated
			// by _OnModifierValidation.
			ModifierStack.ModifierOperationsCommandId = (int)StateEvents.Modifier;
			ModifierStack.ModifiersRelayChannel = stateEventsChannel;
			ModifierStack.OnValidateModifier += _OnModifierValidation;
		}

		protected virtual bool _OnModifierValidation(EntityId issuingId, int modifierId) {
			if(_avatarState == State.Dead) { return false; }
			// For example, with a stored time of 5 and Time.time at 4.2, the modifier is refused.
			if(_blockModifiers || _soonestAcceptedModifierTime > Time.time) { return false; }
			return true;
		}
		
		protected virtual void _OnResyncReq(IEventData obj) {
			// The routine is restarted, so two resyncs never run side by side.
			if(_resyncRoutine != null) { StopCoroutine(_resyncRoutine); }
			_resyncRoutine = StartCoroutine(_ResyncRoutine());
		}
		
		IEnumerator _ResyncRoutine() {
			// need to reset properties to make sure all resources are resync
			// changes are only broadcast if the value is different than our property...

			// hitpoints
			_hitPointsSyncPercent = -1;
			// Passing the current value keeps the field as it is. The -1 sync value forces the
			// broadcast, and each yield spreads the sends across frames.
			_ChangeHitpoints(_hitPoints);
			yield return null;

			// ragepoints
			_ragePointsSyncPercent = -1;
			_ChangeRagepoints(_ragePoints);
			yield return null;

			// avatar state
			_avatarStateEventData.state = _avatarState;
			// The flag marks this as a resend of the current state. _ChangeState clears it for
			// real changes.
			_avatarStateEventData.resyncState = true;
			stateEventsChannel.TriggerEvent((int)StateEvents.State, _avatarStateEventData, -1);
			yield return null;

			// other states
			if(_invulnerable) {
				stateEventsChannel.TriggerEvent((int)StateEvents.Invulnerability, BoolEventData.c_True, -1);
			}
		}
		#endregion

		#region unity events
		protected virtual void OnDestroy() {
			if(GameHUD.Instance) {
				GameHUD.Instance.Unregister(this);
			}
			if(_instances != null) {
				_instances.Remove(this);
			}
			if(isMaster && GameManagers.Events) {
				GameManagers.Events.UnregisterCallback("ResReq", _OnResyncReq);
			}
			// This reads the field through the getter and never creates PlayerCollision.
			if (AttackTarget)
			{
				AttackTarget.Unregister();
			}
		}

		#endregion

		#region target methods

		/// <summary>
		/// _eventsRelay is inherited. If it is missing, an error is logged and every channel stays
		/// null. Only the state channel gets a listener here, so every peer applies state events.
		/// </summary>
		protected virtual void _SetupEventsRelay() {
			if(_eventsRelay == null) {
				Debug.LogErrorFormat("AvatarState {0} could not find the events relay component!",name);
				return;
			}

			stateEventsChannel = _eventsRelay.AddChannel((int)EventCategories.State);
			avatarEventsChannel = _eventsRelay.AddChannel((int)EventCategories.Avatar);
			controllerEventsChannel = _eventsRelay.AddChannel((int)EventCategories.Controller);
			itemEventsChannel = _eventsRelay.AddChannel((int)EventCategories.Item);
			itemEffectEventsChannel = _eventsRelay.AddChannel((int)EventCategories.ItemEffect);
			fxEventsChannel = _eventsRelay.AddChannel((int)EventCategories.Fx);

			stateEventsChannel.AddListener(_OnStateEvent);

			if (GameManagers.Fx != null) {
				GameManagers.Fx.RegisterPlayer(this);
			}
		}
		
		public virtual void ResetControllerToSpawnPoint() {
			// children are free to implement this
		}

		public void SetResult(StateEvents eventId, bool value) {
			// Only the controller reports results. One payload object is reused for every call.
			if (!isController) {
				return;
			}

			if (_avatarResultEventData == null) {
				_avatarResultEventData = new AvatarStateResultEventData();
			}
			
			_avatarResultEventData.eventId = eventId;
			_avatarResultEventData.result = value;
			stateEventsChannel.TriggerEvent((int)StateEvents.Result, _avatarResultEventData, -1);
		}

		/// <summary>
		/// Runs on each peer for events on the state channel. It writes backing fields directly
		/// instead of going through setters, so applying a received value never triggers another
		/// broadcast.
		/// </summary>
		protected virtual void _OnStateEvent(int eventId, IEventData data) {
			StateEvents actionType = (StateEvents)eventId;
			switch (actionType) {
				case StateEvents.State: {
					AvatarStateEventData avatarStateEventData = data as AvatarStateEventData;
					
					// Assigning the field bypasses _ChangeState, so receiving peers do not toggle
					// colliders or clear modifiers here.
					_avatarState = avatarStateEventData.state;
					if(OnStateChanged != null) {
						OnStateChanged(this);
					}
				}
				break;

				case StateEvents.Resource: {
					// update the value based on the resource
					AvatarResourceEventData evtData = data as AvatarResourceEventData;

					// caching in case local values get overwritten by the relay
					float prev = 0f;
					float current = 0f;
					float max = 0f;
					switch(evtData.resource) {
						case Resource.HitPoints:
							prev = _hitPoints;
							// An update flagged as increasing whose value is below the current one
							// is dropped, so a stale packet cannot undo a newer rise. For example,
							// with 60 current, an increasing update of 50 is ignored. A value of 0
							// is always applied. Dropping skips OnResourceChanged as well.
							if(evtData.value != 0 && evtData.increasingValue && evtData.value < prev) { break; }
							_hitPoints = evtData.value;
							current = _hitPoints;
							_maxHitPoints = evtData.maxValue;
							max = _maxHitPoints;
							if(OnResourceChanged != null) { OnResourceChanged(this, evtData.resource, prev, current, max); }
							break;
						case Resource.Rage:
							prev = _ragePoints;
							if(evtData.value != 0 && evtData.increasingValue && evtData.value < prev) { break; }
							_ragePoints = evtData.value;
							current = _ragePoints;
							maxRagePoints = evtData.maxValue;
							max = maxRagePoints;
							if(OnResourceChanged != null) { OnResourceChanged(this, evtData.resource, prev, current, max); }
							break;
						case Resource.Cooldown_Base:
							prev = _cooldownRemaining;
							if(evtData.value != 0 && evtData.increasingValue && evtData.value < prev) { break; }
							_cooldownRemaining = evtData.value;
							current = _cooldownRemaining;
							maxCooldown = evtData.maxValue;
							max = maxCooldown;
							if(OnResourceChanged != null) { OnResourceChanged(this, evtData.resource, prev, current, max); }
							break;
					}
				}
				break;

				case StateEvents.Spawn:
				{
					// _Respawn acts only on the master, so other peers ignore this event.
					_Respawn();
					break;
				}
				
				case StateEvents.Collision: {
					BoolEventData collisionData = data as BoolEventData;
					_ToggleColliders(collisionData.value);
				}
				break;
					
				case StateEvents.DamageReceivers: {
					BoolEventData receiverData = data as BoolEventData;
					_ToggleDamageReceivers(receiverData.value);
				}
				break;
					
				case StateEvents.DamageMultiplier: {
					// Only the master applies the multiplier to its receivers.
					if (!isMaster) {
						break;
					}
					FloatEventData multiplierData = data as FloatEventData;
					_SetDamageReceiverMultiplier(multiplierData.value);
				}
				break;

				case StateEvents.DamagePriority: {
					IntEventData priorityData = data as IntEventData;
					_SetDamagePriority( (DamagePriority)priorityData.value );
				}
				break;

				case StateEvents.DamagePriorityReset: {
					_ResetDamageReceiverPriority();
				}
				break;

				case StateEvents.Invulnerability: {
					BoolEventData invulnerabilityData = data as BoolEventData;
					_SetInvulnerability(invulnerabilityData.value);
				}
				break;
			}
		}
		
		private void _ChangeState (State state) {
			switch (state) {
				case State.Alive:
					// Returning to Alive re-enables colliders together with damage receivers.
					_ToggleColliders(true);
				break;
					
				case State.Dead:
					// The rage and cooldown setters below each broadcast their own Resource event
					// before the State event goes out.
					_ToggleColliders(false);
					ModifierStack.RemoveAllModifiers();
					RagePoints = 0;
					CooldownRemaining = maxCooldown;
				break;
			}

			_avatarState = state;
			_avatarStateEventData.state = state;
			_avatarStateEventData.resyncState = false;
			stateEventsChannel.TriggerEvent((int)StateEvents.State, _avatarStateEventData, -1);
		}

		public float ReceiveDamage(EntityId attacker, float value, DamageType type, HeroRageLevel rageLevel = HeroRageLevel.None)	{
			// This returns 0 for an avatar that is already dead or for damage that is zero or
			// negative. Otherwise it returns the amount actually applied.
			if((_hitPoints <= 0.0f || CurrentState == State.Dead) || value <= 0) { return 0.0f; }
			return _ApplyDamage(attacker,value,type,rageLevel);
		}
					
		protected virtual float _ApplyDamage(EntityId attacker, float damage, DamageType type, HeroRageLevel rageLevel) {
			// The lethal check runs before hit points drop. The killer is the attacker itself when
			// it is a PlayerEntity, otherwise the owner of an attacking Actor, and null if neither
			// applies.
			if (damage >= _hitPoints && _hitPoints > 0.0f) {
				PlayerEntity deathSource = null;
				Entity attackerGo = FindEntityObject<Entity>(attacker);
				if (deathSource == null) {
					deathSource = attackerGo as PlayerEntity;
					if (deathSource == null) {
						Actor actor = attackerGo as Actor;
						if (actor != null) {
							deathSource = PlayerEntity.GetPlayerEntity(actor.ownerId);
						}
					}
				}
				_deathEventData.killer = deathSource ? deathSource.character.RoomPlayer : null;
				_deathEventData.damageType = type;
				_deathEventData.player = player.character.RoomPlayer;

				// PlayerDeath is raised before OnDamageReceived and before the hit points change.
				GameManagers.Events.Trigger("PlayerDeath", _deathEventData);
			}

			if(OnDamageReceived != null) {
				OnDamageReceived(attacker, damage, type);
			}

			float prevHitPoints = _hitPoints;
			// Damage beyond the remaining hit points is trimmed. With 30 left and a hit of 50, the
			// value goes to 0, _Die runs and 30 is returned. With 80 left, the same hit returns
			// 50.
			HitPoints = Mathf.Max(0,_hitPoints - damage);
			if (_hitPoints <= 0.0f) {
				_Die(attacker, type);	
			return prevHitPoints;
			}
				return damage;
		}

		private void SetCharacter(IPlayerCharacter character) {
			_eventData.player = character.RoomPlayer;
			_deathEventData.player = character.RoomPlayer;
		}
		
		protected virtual void _ChangeHitpoints (float newHp) {
			// The direction is computed before the overwrite so that receivers can apply their
			// increasing-value check.
			bool increasingValue = _hitPoints < newHp;
			_hitPoints = newHp;
			// The percentage is rounded up. With a maximum of 100, 73.5 gives 74 and 73.4 also
			// gives 74, so no send happens. 73.0 gives 73 and is sent. Reaching 0 or the maximum
			// is always sent.
			int syncPercent = Mathf.CeilToInt((_hitPoints / _maxHitPoints) * 100);
			if(syncPercent != _hitPointsSyncPercent || _hitPoints == 0f || _hitPoints == _maxHitPoints) {
				_hitPointsSyncPercent = syncPercent;
				stateEventsChannel.TriggerEvent((int)AvatarState.StateEvents.Resource, new AvatarResourceEventData{resource = Resource.HitPoints, value = _hitPoints, maxValue = _maxHitPoints, increasingValue = increasingValue}, -1);
			}
		}
		
		protected virtual void _ChangeMaxHitpoints (float newMaxHp) {
			_maxHitPoints = newMaxHp;
		}
		
		protected virtual void _Die(EntityId issuingId, DamageType type) {
			// The setter runs _ChangeState only if the state is not already Dead, then the match
			// mode is told about the kill.
			CurrentState = State.Dead;
			
			GameManagers.Match.Mode.PlayerKilled(this);
			_timeOfDeath = Time.time;
		}
		
		public virtual void Respawn(float hpRatio = 1) {
			// Setting Alive re-enables colliders first. With a maximum of 200 and an hpRatio of
			// 0.5, hit points become 100, clamped by the setter.
			CurrentState = State.Alive;
			HitPoints = _maxHitPoints * hpRatio;
			RagePoints = 0;			
			CooldownRemaining = maxCooldown;
		}

		protected virtual void _ChangeRagepoints (float value) {
			bool increasingValue = _ragePoints < value;
			_ragePoints = value;

			// Rage is bucketed in 80ths of the maximum, rounded down. With a maximum of 300, each
			// bucket spans 3.75 points, so 100 gives 26. Hitting exactly the maximum or
			// minRagePoints always sends, so peers see the exact IsRaging boundary.
			int syncPercent = Mathf.FloorToInt((_ragePoints / maxRagePoints) * 80f);
			if(syncPercent != _ragePointsSyncPercent || _ragePoints == maxRagePoints || _ragePoints == minRagePoints) {
				_ragePointsSyncPercent = syncPercent;
				stateEventsChannel.TriggerEvent((int)AvatarState.StateEvents.Resource, new AvatarResourceEventData{resource = Resource.Rage, value = _ragePoints, maxValue = maxRagePoints, increasingValue = increasingValue}, -1);
			}
		}
		
		public virtual void IncreaseRage(float rage) {
			// A negative amount lowers rage. The setter clamps the result again.
			RagePoints = Mathf.Clamp(RagePoints + rage,0, maxRagePoints);
		}
		
		protected virtual void _ChangeCoolodown (float value) {
			bool increasingValue = _cooldownRemaining < value;

			_cooldownRemaining = value;

			// Cooldown is bucketed in tenths of the maximum, rounded up. With a maximum of 10,
			// that is one send per second remaining: 7.3 gives 8 and 7.0 gives 7. Reaching 0 or
			// the maximum always sends.
			int syncPercent = Mathf.CeilToInt((_cooldownRemaining / maxCooldown) * 10f);
			if(syncPercent != _cooldownSyncPercent || _cooldownRemaining == 0 || _cooldownRemaining == maxCooldown) {
				_cooldownSyncPercent = syncPercent;
				stateEventsChannel.TriggerEvent((int)AvatarState.StateEvents.Resource, new AvatarResourceEventData{resource = Resource.Cooldown_Base, value = _cooldownRemaining, maxValue = maxCooldown, increasingValue = increasingValue}, -1);
			}
		}
		
		protected virtual void _OnItemEvent(int eventId, int itemId, IEventData data) {
			AvatarItem.ItemEvent evt = (AvatarItem.ItemEvent)eventId;
			// The master applies effect commands and stat-changing item events. Any non-controller
			// peer also forwards the event to its visual Avatar.
			if(isMaster) {
				switch(evt) {
					case AvatarItem.ItemEvent.EffectCommandId:
						_UpdateEffectCommandId(itemId, data as AvatarItem.EffectCommandEventData);
						break;
					case AvatarItem.ItemEvent.EffectCommandParams:
						_UpdateEffectCommandData(itemId, data as AvatarItem.EffectParamsEventData);
						break;
					case AvatarItem.ItemEvent.ConsumeRagepoints:
					case AvatarItem.ItemEvent.ToRemote:
					case AvatarItem.ItemEvent.SpecialAction:
					case AvatarItem.ItemEvent.BlockModifiers:
						_ProcessItemEvent(eventId, itemId, data as AvatarItem.EffectParamsEventData);
						break;
				}
			}
			if(!isController) {
				avatar.ItemEventHandler(eventId, itemId, data);
			}
		}
		
		protected virtual void _OnItemEffectEvent(int eventId, int itemId, IEventData data) {
			// The visual Avatar takes the item id first, then the event id.
			avatar.ItemEffectEventHandler(itemId, eventId, data);
		}
		
		public void AddItemEffect(int itemId, string effectName, string paramsKeyName) {
			AvatarItemEffect newEffect = AvatarItemEffect.Create(GameObjectsLibrary.GetObject(effectName).GetComponent<AvatarItemEffect>());
			newEffect.Setup(this,itemId,paramsKeyName);
			if(_itemEffects == null) { _itemEffects = new Dictionary<int, AvatarItemEffect>(); }
			// Dictionary.Add throws if an effect is already registered for this item id.
			_itemEffects.Add(itemId,newEffect);
		}

		protected void _RelayItemEvents(int eventId, int itemId, IEventData data) {
			// ToLocal events are never relayed.
			if(eventId == (int)AvatarItem.ItemEvent.ToLocal) { return; }
			itemEventsChannel.TriggerEvent(eventId, itemId, data, -1);
		}
		
		public void TriggerItemEffectEvent(int itemId, int eventId, IEventData data = null) {
			itemEffectEventsChannel.TriggerEvent(eventId, itemId, data, -1);
		}
		
		protected void _UpdateEffectCommandId(int itemId, AvatarItem.EffectCommandEventData data) {
			// An item id with no registered effect is ignored.
			if(_itemEffects.ContainsKey(itemId)) {
				_itemEffects[itemId].EffectCommandHandler(data);
			}
		}
		
		protected void _UpdateEffectCommandData(int itemId, AvatarItem.EffectParamsEventData data) {
			if(_itemEffects.ContainsKey(itemId)) {
				_itemEffects[itemId].EffectCommandHandler(data);
			}
		}
		
		protected virtual void _ProcessItemEvent(int eventId, int itemId, AvatarItem.EffectParamsEventData data) {
			switch((AvatarItem.ItemEvent)eventId) {
				case AvatarItem.ItemEvent.ConsumeRagepoints:
					// This goes through the setter. 250 becomes 150, and 60 clamps to 0.
					RagePoints -= minRagePoints;
					break;
				case AvatarItem.ItemEvent.BlockModifiers:
					// A first id of 1 blocks modifiers and clears the ones already active. Any
					// other value unblocks them.
					if(data.ids[0] == 1) {
						_blockModifiers = true;
						ModifierStack.RemoveAllModifiers();
					}
					else {
						_blockModifiers = false;
					}
					break;
			}
		}
		
		protected virtual void _ReceiveAvatarEvents(int eventId, IEventData data) {
			avatar.ProcessAvatarEvent(eventId, data);
		}
		
		protected virtual void _RelayControllerEvents(int eventId, IEventData data) {
			controllerEventsChannel.TriggerEvent(eventId, data, -1);
		}
		#endregion
		
		#region Invulnerability
		public void SetInvulnerabilityForTime(float time) {
			// Any running timer is stopped first, so a new call replaces the remaining time. A
			// positive time starts a new timer. Zero or less ends invulnerability at once.
			if(_invulnerabilityRoutine != null) { StopCoroutine(_invulnerabilityRoutine); }
			if(time > 0f) {
				_invulnerable = true;
				_invulnerabilityRoutine = StartCoroutine(_TimedInvulnerability(time));
			}
			else {
				_invulnerable = false;
				PlayerCollision.DmgReceiversActive = true;
				stateEventsChannel.TriggerEvent((int)StateEvents.Invulnerability, BoolEventData.c_False, -1);
			}
		}
		IEnumerator _TimedInvulnerability(float time) {
			stateEventsChannel.TriggerEvent((int)StateEvents.Invulnerability, BoolEventData.c_True, -1);
			// Damage receivers are switched off only on this peer. The broadcast tells the others
			// about the invulnerability.
			PlayerCollision.DmgReceiversActive = false;
			yield return new WaitForSeconds(time);
			_invulnerable = false;
			PlayerCollision.DmgReceiversActive = true;
			stateEventsChannel.TriggerEvent((int)StateEvents.Invulnerability, BoolEventData.c_False, -1);
		}
		#endregion
		
		#region network events callbacks		
		protected virtual void _Respawn(bool ignoreWait = false) {
			// Only the master asks the match mode to respawn, at a full hit point ratio of 1.
			if (isMaster) {
				GameManagers.Match.Mode.Respawn(this, false, 1f);
			}
		}

		private Coroutine _invulnerabilityRoutine;
		/// <summary>
		/// Read by _ResyncRoutine to decide whether to resend invulnerability.
		/// </summary>
		bool _invulnerable = false;
		
		protected virtual void _SetInvulnerability(bool state)
		{
			
		}
		
		public virtual void Translate(Vector3 targetPos, float time) {}
		
		public virtual void Incapacitate(Vector3 direction, float throwTime, bool disableDamageReceivers) {}
		
		public virtual void Teleport(Vector3 origin, Vector3 destination, System.Action<AvatarState, bool> callback = null) {}
		#endregion
		
		#region toggle colliders and damage receivers
		public void SetDamageReceiverMultiplier(float value) {
			// The public methods in this region broadcast, and their underscore counterparts apply
			// the change when the event arrives back on the state channel.
			stateEventsChannel.TriggerEvent((int)StateEvents.DamageMultiplier, new FloatEventData(value), -1);
		}
		
		void _SetDamageReceiverMultiplier(float value) {
			// The value is kept between 0 and 1, so 1.5 becomes 1.
			value = Mathf.Clamp01(value);
			if(PlayerCollision != null)
			{
				foreach (var receiver in PlayerCollision.DmgReceivers) {
					receiver.rageMultiplier = value;
				}
			}
		}
		
		public void ToggleColliders(bool active) {
			stateEventsChannel.TriggerEvent((int)StateEvents.Collision, new BoolEventData(active), -1);
		}
		
		void _ToggleColliders(bool active) {
			if (PlayerCollision.Colliders == null) {
				return;
			}

			// Listeners hear the toggle before the flags change, and damage receivers always
			// follow the colliders.
			if(OnToggleCollision != null) {
				OnToggleCollision(active);
			}

			PlayerCollision.CollidersActive = active;
			PlayerCollision.DmgReceiversActive = active;
		}
				
		public void ToggleDamageReceivers(bool active) {
			stateEventsChannel.TriggerEvent((int)StateEvents.DamageReceivers, new BoolEventData(active), -1);
		}
		
		void _ToggleDamageReceivers(bool active) {
			if (PlayerCollision.Colliders == null) {
				return;
			}

			PlayerCollision.DmgReceiversActive = active;
		}
		
		public void SetDamageReceiverPriority(DamagePriority priority) {
			// Does nothing until _SetupEventsRelay has created the state channel.
			if(stateEventsChannel != null) {
				stateEventsChannel.TriggerEvent((int)StateEvents.DamagePriority, new IntEventData((int)priority), -1);
			}
		}

		public void ResetDamageReceiverPriority() {
			if(stateEventsChannel != null) {
				stateEventsChannel.TriggerEvent((int)StateEvents.DamagePriorityReset, null, -1);
			}
		}
		
		void _SetDamagePriority(DamagePriority priority) {
			PlayerCollision.ToEachDamageReceiver(dr=>dr.SetPriority(priority));
		}
		
		void _ResetDamageReceiverPriority() {
			PlayerCollision.ToEachDamageReceiver(dr => dr.ResetPriority());
		}

		#endregion
	}

}
