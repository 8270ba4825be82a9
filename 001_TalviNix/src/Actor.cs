/*
 * Base class for networked game actors. It keeps a relayed state and hit-point value, a static
 * registry of started actors with numeric ids, and a visual geometry that is created the first
 * time it is needed. Setting State or HitPoints stores the value and sends it on the control
 * channel that OnInitialize creates, so OnInitialize must run before either setter is used.
 * _OnControlEvent writes incoming values straight into the backing fields. The master peer hands
 * out dynamic ids, every started actor joins the registry, and OnDestroy removes it again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TalviNix.Assets;
using UnityEngine;
using UdpKit;

namespace TalviNix
{
	public class Actor : Entity
	{
		/// <summary>
		/// Used as the channel key passed to AddChannel; Control is the only category opened here.
		/// </summary>
		public enum EventCategories
		{
			Control,
			State
		}

		public enum States
		{
			Spawned = 0,
			Active,             
			Alive,
			Dead,
			Inactive,           
			Destroyed,          // State retained until the object is destroyed
            LastState
		}

        /// <summary>
        /// Event ids on the control channel; subclasses add their own ids after these, as
        /// ArenaModifierPickupActor does with 10.
        /// </summary>
        public const int e_damageReceived = 1;
        public const int e_state = 2;
        public const int e_hitPoints = 3;

        public int actorId = -1;
		public PrefabAssetReference geometry;

		// Geometry will be spawn automatically on start if not scene geometry
		[TalviNix.Utils.EnumFlags] public ActorDesignation designation;
		
        protected States _state;
        public States State
        {
	        get { return _state; }
	        set
	        {
		        // Only a real change is broadcast, so setting the same state twice sends no event
		        // and does not fire OnStateChanged.
		        if (_state != value)
		        {
			        _state = value;
			        
			        // The state travels as an int and is cast back to States in _OnControlEvent.
			        _controlEventsChannel.TriggerEvent(e_state, new IntEventData((int)value));
			        
			        if (OnStateChanged != null) OnStateChanged(this, _state);
		        }
	        }
        }

        public Action<Actor, States> OnStateChanged;

        [HideInInspector]
        public bool hasSceneGeometry = false;       
        [HideInInspector]
        public EntityId ownerId;
        
        protected float _hitPoints = 123;
        /// <summary>
        /// The setter reuses the single _hpEventData instance instead of allocating one per change.
        /// </summary>
        public virtual float HitPoints
        {
	        get { return _hitPoints; }
	        set
	        {
		        if (value != _hitPoints)
		        {
			        _hitPoints = value;
			        
			        _hpEventData.value = value;

			        _controlEventsChannel.TriggerEvent(e_hitPoints, _hpEventData);

			        // MaxHitPoints follows the highest value ever set: with Max 100, setting 120
			        // makes Max 120.
			        if (MaxHitPoints < value) MaxHitPoints = value;
		        }
	        }
        }
        
        public virtual float MaxHitPoints
        {
	        get;
	        set;
        }
        
        public static List<Actor> AllActors { get { return _allActors; } }

        protected IEventsRelayChannel _controlEventsChannel;
        
        
        [HideInInspector]
        public Vector3 localScale = Vector3.zero; //Spawn doesn't copy local scale values on spawn. We use this as a temporary fix
        
        /// <summary>
        /// Dynamic ids restart at 2000; actors that already carry a non-negative actorId are never
        /// renumbered.
        /// </summary>
        public static void ResetIds()
        {
	        _globalIdHelper = c_actorDynamicStartId;
        }

        public virtual void StartInteraction(PlayerEntity activatingPlayer) { }

        public virtual void EndInteraction(PlayerEntity activatingPlayer) { }

        public virtual void Activate(PlayerEntity activatingPlayer) { }
        public virtual void Deactivate(PlayerEntity activatingPlayer) { }

        private static int c_actorDynamicStartId = 2000;
        private static int _globalIdHelper = c_actorDynamicStartId;
        private static List<Actor> _allActors = new List<Actor>();
        
        protected FloatEventData _hpEventData = new FloatEventData(0f);

        protected virtual void OnEnable()
        {
        } 
        
        protected virtual void OnDisable()
        {
	        // Undoes the match subscription that OnStartMaster makes, so only the master side
	        // unsubscribes.
	        if (isMaster && GameManagers.Match != null) GameManagers.Match.OnStateChanged -= OnMatchStateChange;
        }

        public override void OnInitialize()
        {
	        base.OnInitialize();
	        
	        // Every control event used by this class and its subclasses goes through this channel.
	        _controlEventsChannel = _eventsRelay.AddChannel((int)Actor.EventCategories.Control);
	        
	        _controlEventsChannel.AddListener(_OnControlEvent);
        }

        public override void OnStartMaster()
        {
            base.OnStartMaster();
           
            // Only the master peer manage the Actor states for a given actor
            if(GameManagers.Match != null) GameManagers.Match.OnStateChanged += OnMatchStateChange;
            
            // A preset id is kept; otherwise the next counter value is used, so the first dynamic
            // actor gets 2000 and the next 2001.
            if (actorId < 0) 
            {
                actorId = _globalIdHelper;
                _globalIdHelper++;
            }
            
            _allActors.Add(this);
        }
        
        public override void OnStartSlave()
        {
            base.OnStartSlave();

            // On a peer that is also master, OnStartMaster has already added the actor, so this
            // check avoids a second entry.
            if (!isMaster) _allActors.Add(this);
            // Reading Geometry here starts the lazy creation; a null result with a prefab name set
            // means it could not be found or created.
            if(!string.IsNullOrEmpty(geometry.name) && Geometry == null) Debug.LogErrorFormat("Actor geometry error on {0}",gameObject.name);
        }

        protected virtual void OnMatchStateChange(MatchManager.State state)
        {
        }
        
        protected virtual void OnDestroy()
        {
            _allActors.Remove(this);
            
            // Scene geometry outlives the actor, so its link back to this actor is cleared.
            if(hasSceneGeometry && _geometry != null)
            {
	            _geometry.TargetObject = null;
            }
        }

        protected virtual void OnDestroyActor()
        {
        }

        /// <summary>
        /// Linear scan that returns the first actor with a matching id, or null when there is none.
        /// </summary>
        public static Actor GetActorById(int id)
        {
            for (int i = 0; i < _allActors.Count; i++)
            {
                if ((_allActors[i]).actorId == id)
                    return _allActors[i];
            }

            return null;
        }

        public virtual void DestroyActor(float delay)
        {
	        // The hook runs right away, even when the actual destruction is delayed.
	        OnDestroyActor();

	        StartCoroutine(DestroyActorRoutine(delay));
        }
        
        private IEnumerator DestroyActorRoutine(float delay)
        {
	        // With a delay of zero or less there is no yield, so the object is destroyed inside
	        // the StartCoroutine call itself.
	        if (delay > 0) yield return new WaitForSeconds(delay);
	        
	        GameManagers.Actors.Destroy(gameObject);
        }
        
		public virtual void ActorSceneDataChanged(ActorEditor actorEditor)
		{
		}

		public virtual void ActorCommandHandler(int command)
		{
		}

		// Add health to an actor using with this function allows to keep track of true healing. Overheading shields and selfesteem boost should be done in the actor itself
		// Directly increasing HitPoints would result in the UI hp slider maxing out
		public virtual void Heal(float amount)
		{
			// Lifts the cap to the current hit points first, so the clamp below cannot lower them;
			// HP 80, Max 100 and a heal of 30 give 100.
			if(MaxHitPoints < HitPoints) 
			{
				MaxHitPoints = HitPoints;
			}

			HitPoints = Mathf.Clamp(HitPoints + amount, 0 , MaxHitPoints);
		}
        
		// An object may have a Geometry / Model that graphically represents it
		protected ActorGeometry _geometry;

		// Instance of the geometry, automatically spawned on demand if not given at design time
		public virtual ActorGeometry Geometry
		{
			get
			{
				// Resolution order: geometry already registered for this actorId, then a new
				// instance built from the prefab name. When the name is empty the result stays
				// null and the lookup is tried again on the next access.
				if(_geometry == null)
				{
					_geometry = ActorGeometry.GetActorGeometryById(actorId);
					
					if (_geometry == null)
					{
						if(State == States.Dead) Debug.LogError("Geometry spawn request on dead minion");
						
						var geo = geometry.name;
						if (!string.IsNullOrEmpty(geo))
						{
							var go = ActorGeometry.CreateAndAttachGeometry(geo, this);
							
							_geometry = go.GetComponent<ActorGeometry>();
							_geometry.TargetObject = this;
							OnGeometryAcquired(_geometry);
						}
					}
					else
					{
						_geometry.TargetObject = this;
						OnGeometryAcquired(_geometry);
					}
				}
			
				return _geometry;
			}
		}
		
		protected virtual void OnGeometryAcquired(ActorGeometry geometry)
		{
			// Passes ownerId to any listener attached to the geometry.
			if(geometry != null && _geometry.OnGeomteryAttached != null) geometry.OnGeomteryAttached(ownerId);
		}

		protected virtual void _OnControlEvent(int eventId, IEventData data)
		{
			switch (eventId)
			{
				case e_hitPoints:
					// These cases write the backing fields, not the properties, so applying a
					// relayed value does not send it again or fire OnStateChanged.
					_hitPoints = (data as FloatEventData).value;							
					break;
				
				case e_state:
					_state = (States)(data as IntEventData).value;					
					break;
				
				case e_damageReceived:
					// The relayed event carries no player, so EntityId.Invalid is passed on.
					_GeometryOnDamageReceived(EntityId.Invalid);
					break;
			}
		}

		public void GeometryDamageReceived(EntityId targetPlayer)
		{
			// Damage feedback goes through the channel with no payload, and _OnControlEvent
			// handles it.
			_controlEventsChannel.TriggerEvent(e_damageReceived, null);
		}

		void _GeometryOnDamageReceived(EntityId targetPlayer)
		{
			if (PlayerEntity.Instance == null) return;
			
			// Uses the field, not the Geometry property, so receiving damage never creates
			// geometry; it only plays feedback on geometry that already exists.
			if(_geometry) _geometry.OnDamageReceived();
		}
	}
}
