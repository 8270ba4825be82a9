/*
 * Gives networked objects a numeric identity and keeps a static map from id to GameObject.
 * EntityIdentity.Attach either takes the next value from a shared counter (master side) or uses an
 * id supplied by the caller (slave side), then records the pair in the map. The component removes
 * its entry when it is destroyed. EntityId wraps the raw uint with value equality and hashing so
 * it can key that map, and resolves back to its object through Entity.FindEntityObject, which
 * reads the same map.
 */
using System.Collections.Generic;

using UnityEngine;

namespace TalviNix
{

	/// <summary>
	/// Generic identity assigned to networked objects, that allows authorities to find networked entities from raw id value.
	/// 
	/// This is roughly equivalent to the NetworkInstanceId in UNET.
	/// </summary>
	[System.Serializable]
	public struct EntityId
	{

		[SerializeField]
		private readonly uint m_Value;

		/// <summary>
		/// This is the largest uint, so the counter, which starts at 1, only reaches it after the
		/// full range is used; GetId returns it for unknown values.
		/// </summary>
		public static EntityId	Invalid	= new EntityId(0xffffffff);
		internal static EntityId	Zero	= new EntityId(0);

		public uint Value
		{
			get { return m_Value; }
		}

		public GameObject GameObject
		{
			get
			{
				// The result is cached only on this struct value, and a null result is looked up
				// again on the next read.
				if (_object == null)
				{
					var logic = Entity.FindEntityObject<Entity>(this);
					_object = logic != null ? logic.gameObject : null;
				}
				return _object;
			}
		}

		public EntityId(uint value)
		{
			m_Value = value;
			_object = null; ;
		}

		public static bool operator ==(EntityId c1, EntityId c2)
		{
			return c1.m_Value == c2.m_Value;
		}

		public static bool operator !=(EntityId c1, EntityId c2)
		{
			return c1.m_Value != c2.m_Value;
		}

		public bool IsEmpty()
		{
			// Zero means no id has been assigned yet, because the counter starts at 1; both Attach
			// overloads assign only while this is true.
			return m_Value == 0;
		}

		public override int GetHashCode()
		{
			return (int)m_Value;
		}

		public override bool Equals(object obj)
		{
			return obj is EntityId && this == (EntityId)obj;
		}

		public override string ToString()
		{
			return m_Value.ToString();
		}

		private GameObject _object;

	}

	public class EntityIdentity : MonoBehaviour
	{
		private static uint s_NextId = 1;

		private static Dictionary<EntityId, GameObject> _idMap = new Dictionary<EntityId, GameObject>();

		private EntityId _id;

		public EntityId Id
		{
			get { return _id; }
			private set
			{
				_id = value;
			}
		}

		public static void ResetIds()
		{
			s_NextId = 1;

			if (_idMap != null)
				_idMap.Clear();
		}

		/// <summary>
		/// Attach entity identity to go for networked tracking. Network spawn occurs on object creation.
		/// </summary>
		static public void Attach(GameObject go)
		{
			var script = go.GetComponent<EntityIdentity>();
			if (script == null)
				script = go.AddComponent<EntityIdentity>();
			// Repeat calls on an object that already has an id keep that id and add no second map
			// entry.
			if (script.Id.IsEmpty())
			{
				script.Id = AssignId();
				_idMap.Add(script.Id, go);
			}
		}

		/// <summary>
		/// Attach instance to networked objectID
		/// </summary>
		static public void Attach(GameObject go, uint entityId)
		{
			var script = go.GetComponent<EntityIdentity>();
			if (script == null)
				script = go.AddComponent<EntityIdentity>();
			if (script.Id.IsEmpty())
			{
				script.Id = new EntityId(entityId);
				// On a duplicate, the component still keeps the given id, but the map keeps
				// pointing at the earlier object.
				if (_idMap.ContainsKey(script.Id))
				{
					Debug.LogWarningFormat("Entity id {0} for {1} already exists!", script.Id.Value, go.name);
					return;
				}
				_idMap.Add(script.Id, go);
			}
		}

		/// <summary>
		/// Get a unique entity identity
		/// </summary>
		public static EntityId AssignId()
		{
			uint tmp = s_NextId;
			++s_NextId;
			return new EntityId(tmp);
		}

		public static EntityId GetId(uint value)
		{
			if (value == EntityId.Invalid.Value)
				return EntityId.Invalid;

			// A linear scan over the keys returns the stored EntityId for the raw value, or
			// Invalid when none matches.
			foreach (var entry in _idMap.Keys)
			{
				if (entry.Value == value)
				{
					return entry;
				}
			}
			return EntityId.Invalid;
		}

		public static GameObject GetObject(EntityId id)
		{
			GameObject obj = null;
			_idMap.TryGetValue(id, out obj);
			return obj;
		}

		static public void DestroyAll()
		{
			// The values are copied so the map is not enumerated while objects are destroyed.
			// Unity destroys them later in the frame, so their OnDestroy removals run against the
			// map that was already cleared.
			var objects = new List<GameObject>(_idMap.Values);
			for (int i = 0; i < objects.Count; i++)
			{
				Destroy(objects[i]);
			}
			_idMap.Clear();
		}

		private void OnDestroy()
		{
			_idMap.Remove(Id);
		}
	}
}
