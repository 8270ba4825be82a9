using UnityEngine;

namespace TalviNix
{
	/// <summary>
	/// Basis for entity system. Controllers and Controllables are presenters of entities
	/// </summary>
	public class Entity : MonoBehaviour
	{

		[HideInInspector]
		public bool initialize = true;

		[HideInInspector]
		public bool	isMaster		= true;

		[HideInInspector]
		public bool isController = true;

		private EntityIdentity _identity;

		/// <summary>
		/// Caches the EntityIdentity lookup. Returns Invalid when the object has no identity.
		/// </summary>
		public EntityId Id
		{
			get
			{
				if (_identity == null)
					_identity = GetComponent<EntityIdentity>();
				if (_identity)
					return _identity.Id;

				return EntityId.Invalid;
			}
		}

		protected IEventsRelay _eventsRelay;

		public ModifierStack ModifierStack
		{
			get;
			protected set;
		}

		public object NetworkEntity
		{
			get;
			set;
		}

		private bool _initialized = false;
		public bool Initialised
		{
			get { return _initialized; }
		}

		/// <summary>
		/// Called when object is initializing
		/// </summary>
		public virtual void OnInitialize()
		{
		}

		/// <summary>
		/// Called when master object is initializing
		/// </summary>
		public virtual void OnStartMaster()
		{
		}

		/// <summary>
		/// Called when slave object is initializing
		/// </summary>
		public virtual void OnStartSlave()
		{
		}


		/// <summary>
		/// Called when master/slave controller object is initializing
		/// </summary>
		public virtual void OnStartController()
		{
		}

		/// <summary>
		/// Called when master/slave representer (body/model/etc..) is initializing
		/// </summary>
		public virtual void OnStartFollower()
		{
		}


		/// <summary>
		/// Find entity of specified type by entity instance id.
		/// </summary>
		/// <returns>entity object or null</returns>
		public static T FindEntityObject<T>(EntityId id) where T : Entity
		{
			GameObject	obj = EntityIdentity.GetObject(id);
			if (obj != null)
				return obj.GetComponent<T>();
			return default(T);
		}


		/// <summary>
		/// Destroys the given object
		/// </summary>
		public static void Destroy(GameObject obj)
		{
			Object.Destroy(obj);
		}

		public static void DestroyEntityObject(GameObject obj)
		{
			// Listeners receive OnEntityDestroy before the object is destroyed. A missing receiver
			// is allowed.
			obj.SendMessage("OnEntityDestroy", SendMessageOptions.DontRequireReceiver);
			Object.Destroy(obj);
		}

		/// <summary>
		/// Destroys all objects with Entity (less IEntity) component & clears entity identity dictionary
		/// </summary>
		static public void DestroyAll()
		{
			EntityIdentity.DestroyAll();
		}

		public static void Initialize(GameObject instance)
		{
			Entity[] items = instance.GetComponents<Entity>();
			for (int i = 0; i < items.Length; ++i)
			{
				items[i]._Initialize();
			}
		}

		/// <summary>
		/// Flags must be set on every component before any of them initializes, since _Initialize
		/// reads them. Non-master objects take the id given by the network. Masters assign their
		/// own in _Initialize.
		/// </summary>
		public static void Initialize(GameObject instance, bool isMaster, bool isController, uint entityId)
		{
			Entity[] items = instance.GetComponents<Entity>();
			for (int i = 0; i < items.Length; ++i)
			{
				Entity comp = items[i];
				comp.isMaster = isMaster;
				comp.isController = isController;
			}
			if (isMaster == false)
			{
				EntityIdentity.Attach(instance, entityId);
			}
			for (int i = 0; i < items.Length; ++i)
			{
				items[i]._Initialize();
			}
		}

		public static void SetInitialize(GameObject instance, bool initialize)
		{
			Entity[] items = instance.GetComponents<Entity>();
			for (int i = 0; i < items.Length; ++i)
			{
				Entity comp = items[i];
				comp.initialize = initialize;
			}
		}

		protected virtual void Awake()
		{

		}

		protected virtual void Start()
		{
			if (initialize)
				_Initialize();
		}

		/// <summary>
		/// Runs only once per component. Start calls it only when initialize is true. This lets a
		/// spawner clear the flag and call Initialize later with network ids.
		/// </summary>
		protected virtual void _Initialize()
		{
			if (_initialized)
			{
				return;
			}
			if (isMaster)
				EntityIdentity.Attach(gameObject);

			_eventsRelay = GetComponent<IEventsRelay>();

			ModifierStack = gameObject.GetComponent<ModifierStack>();

			OnInitialize();

			// OnStartSlave runs for masters too. Exactly one of OnStartController and
			// OnStartFollower runs.
			if (isMaster)
				OnStartMaster();
			OnStartSlave();

			if (isController)
				OnStartController();
			else
				OnStartFollower();

			_AttachModifierStack();

			_initialized = true;
		}

		protected virtual void _AttachModifierStack()
		{
		}


	}
}
