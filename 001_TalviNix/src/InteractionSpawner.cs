/*
 * Marks one spot where an interaction object can appear. It registers with InteractionDirector on
 * Start and instantiates a random prefab of the given type at its own position and rotation. It
 * forwards the spawned totem's use event to its own interact event, and Used stays true until
 * ResetSpawner destroys the object.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
namespace TalviNix
{
	public class InteractionSpawner : MonoBehaviour
	{
		public InteractionType[] types;
		public UnityEvent interact;
		private GameObject _interactionObject;

		public bool Used { get { return _interactionObject != null; } }

		void Awake()
		{
			_interactionObject = null;
		}

		void Start()
		{
			if (InteractionDirector.Instance)
				InteractionDirector.Instance.RegisterSpawner(this);
		}

		public void Spawn(InteractionType type)
		{
			if (type == null)
				type = types[UnityEngine.Random.Range(0, types.Length)];
			if (Array.Find(types, (InteractionType t) => { return t == type; }))
			{
				_interactionObject = Instantiate(type.GetRandomObject(), transform.position, transform.rotation);
				InteractionTotem totem = _interactionObject.GetComponent<InteractionTotem>();
				if (totem)
				{
					totem.use.AddListener(() =>
					{
						interact.Invoke();
					});
				}
			}
		}

		public void ResetSpawner()
		{
			Destroy(_interactionObject);
			_interactionObject = null;
		}
	}
}
