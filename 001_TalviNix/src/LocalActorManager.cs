/*
 * Serves as the local actor manager. It registers itself in GameManagers on Awake and clears that
 * on destroy, prepares scene actors, spawns prefabs as initialized entities, and destroys or stops
 * actors.
 */
using UnityEngine;

namespace TalviNix
{
    public class LocalActorManager : MonoBehaviour, IActorManager
    {
        private void Awake()
        {
            GameManagers.Actors = this;
        }

        private void Start()
        {
            GameManagers.Match.OnStateChanged += _OnMatchStateChanged;
        }

        private void OnDestroy()
        {
            GameManagers.Actors = null;
        }

        public void SetupSceneActors()
        {
            // Every scene actor gets an EventsRelay, but only those with a positive actorId are
            // initialized as entities.
            Actor[] actors = FindObjectsOfType<Actor>();
            for (int i = 0; i < actors.Length; i++)
            {
                actors[i].gameObject.AddComponent<EventsRelay>();
                if (actors[i].actorId > 0)
                    Entity.Initialize(actors[i].gameObject, true, true, EntityId.Invalid.Value);
            }
        }

        public void StopSceneActors()
        {
            var bossActivables = FindObjectsOfType<Actor>();
            foreach (var b in bossActivables)
            {
                // Only actors implementing IBossActivable are stopped.
                if (b is IBossActivable)
                {
                    ((IBossActivable)b).Stop();
                }
            }
        }

        public GameObject Spawn(EntityId ownerId, GameObject prefab, Vector3 position, Quaternion rotation, System.Action<GameObject> actorSpawnedCallback = null)
        {
            GameObject obj = Instantiate(prefab, position, rotation);
            if (obj != null)
            {
                obj.AddComponent<EventsRelay>();
                // The owner is set and the callback runs before Entity.Initialize, so the callback
                // can configure the object before initialization.
                obj.GetComponent<Actor>().ownerId = ownerId;
                if (actorSpawnedCallback != null)
                {
                    actorSpawnedCallback(obj);
                }
                Entity.Initialize(obj, true, true, EntityId.Invalid.Value);
            }

            return obj;
        }

        public void Destroy(GameObject actorObject)
        {
            Entity.Destroy(actorObject);
        }

        public void DestroyAll()
        {
            // Iterates backwards through AllActors, then clears the list and resets ids so new
            // actors start numbering again.
            for (int i = Actor.AllActors.Count - 1; i >= 0; i--)
            {
                Destroy(Actor.AllActors[i].gameObject);
            }
            Actor.AllActors.Clear();

            Actor.ResetIds();
        }
#region Internal

        void _OnMatchStateChanged(MatchManager.State state)
        {
        }
#endregion
    }
}
