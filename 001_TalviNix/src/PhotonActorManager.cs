using Bolt;
using UnityEngine;

namespace TalviNix
{
	/// <summary>
	/// Spawns, stops and removes networked actors; spawning and network removal happen only on the
	/// server.
	/// </summary>
	public class PhotonActorManager : GlobalEventListener, IActorManager
	{
		private void Awake() {
			GameManagers.Actors = this;
		}

		private void Start() {
			GameManagers.Match.OnStateChanged += _OnMatchStateChanged;
		}

		private void OnDestroy() {
			GameManagers.Actors = null;
		}

		/// <summary>
		/// Instantiate only actors loaded in the scene.
		/// Used only by Server (Master client)
		/// </summary>
		public void SetupSceneActors() {
			if (BoltNetwork.IsServer) {
				var actors = UnityEngine.Object.FindObjectsOfType<Actor>();

				for (int i = 0; i < actors.Length; ++i) {
					// Only scene actors with a positive actorId and scene geometry are networked;
					// the rest stay local.
					if (actors[i].actorId > 0 && actors[i].hasSceneGeometry) {
						_SpawnActorEntity(EntityId.Invalid, actors[i].gameObject, actors[i].gameObject, null);
					}
				}
			}
		}

		/// <summary>
		/// Stop running actors. This may be triggered as a last event of the game when the time is up.
		/// It can be used to stop some AIs, that runs forever, like a boss who's tail is moving, or a late propeller.
		/// Used only by Server (Master client)
		/// </summary>
		public void StopSceneActors() {
			if (!BoltNetwork.IsServer) {
				return;
			}

			var actors = UnityEngine.Object.FindObjectsOfType<Actor>();

			for (int i = 0; i < actors.Length; ++i) {
				IBossActivable boss = actors[i] as IBossActivable;
				if (boss != null) {
					boss.Stop();
				}
			}
		}

		/// <summary>
		/// Spawns an actor on all clients.
		/// Used only by Server (Master client)
		/// </summary>
		public GameObject Spawn(EntityId owner, GameObject prefab, Vector3 position, Quaternion rotation, System.Action<GameObject> actorSpawnedCallback) {
			if (!BoltNetwork.IsServer) {
				return null;
			}

			var instance = UnityEngine.Object.Instantiate(prefab, position, rotation);

			if (instance != null) {
				_SpawnActorEntity(owner, instance, prefab, actorSpawnedCallback);
			}

			return instance;
		}

		/// <summary>
		/// Destroys an actor only on Server (Master client).
		/// This will destroy it on all clients too.
		/// </summary>
		public void Destroy(GameObject actorObject) {
			Actor actor = actorObject.GetComponent<Actor>();

			if (actor) {
				if (BoltNetwork.IsServer) {
					if (actor.NetworkEntity != null) {
						PhotonActorEntity photonActor = actor.NetworkEntity as PhotonActorEntity;

						if (photonActor && photonActor.entity && photonActor.entity.IsAttached) {
							// Destroying the Bolt entity triggers Detached on clients, which
							// removes their copies.
							BoltNetwork.Destroy(photonActor.gameObject);
						}
					}
				}

				// Runs on clients too, so the local object is always removed.
				Entity.Destroy(actorObject);
			}
		}

		/// <summary>
		/// Destroys all actors.
		/// </summary>
		public void DestroyAll() {
			// Iterates backwards because Destroy may remove entries from AllActors during the
			// loop.
			for (int i = Actor.AllActors.Count - 1; i >= 0; --i)
				Destroy(Actor.AllActors[i].gameObject);

			Actor.AllActors.Clear();
			Actor.ResetIds();
		}

		/// <summary>
		/// Used only by Server (Master client)
		/// </summary>
		private void _SpawnActorEntity(EntityId owner, GameObject instance, GameObject prefab, System.Action<GameObject> actorSpawnedCallback) {
			var actor = instance.GetComponent<Actor>();
			if (actor == null) {
				return;
			}

			// The identity is attached before the token is built, because the token reads
			// actor.Id.
			EntityIdentity.Attach(instance);

			actor.ownerId = owner;

			if (actorSpawnedCallback != null) {
				// The callback runs before the token is built, so changes it makes to actor fields
				// reach clients.
				actorSpawnedCallback(instance);
			}

			var token = new ActorSpawnProtocolToken {
				entityId = actor.Id.Value,
				ownerEntityId = owner.Value,
				id = actor.actorId,
				prefabName = prefab.name,
				sceneActor = actor.hasSceneGeometry
			};
			BoltEntity actorEntity = BoltNetwork.Instantiate(BoltPrefabs.PhotonActorEntity, token, instance.transform.position, instance.transform.rotation);

			if (actorEntity) {
				// The server takes control so it owns the entity and may send relay events;
				// TargetActor is then set to link the existing actor.
				actorEntity.TakeControl();
				actorEntity.GetComponent<PhotonActorEntity>().TargetActor = actor;
			}
		}

		private void _OnMatchStateChanged(MatchManager.State state) {

		}
	}
}
