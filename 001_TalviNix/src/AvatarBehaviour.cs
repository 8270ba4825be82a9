/*
 * Base for timed avatar actions driven by a coroutine. Setup stores the owner, and Play starts the
 * routine only while the owner's state is Alive and marks the behaviour playing. Stop halts the
 * routine and clears the flag, and Terminate stops and then destroys the object.
 */
using System.Collections;
using UnityEngine;

namespace TalviNix
{
    public class AvatarBehaviour : MonoBehaviour
    {
        protected Avatar _avatar;
        protected Coroutine _behaviourRoutine;

        public virtual bool IsPlaying
        {
            get;
            protected set;
        }

        public virtual void Setup(Avatar owner)
        {
            _avatar = owner;
        }

        public virtual void Terminate()
        {
            if (IsPlaying)
                Stop();

            Destroy(gameObject);
        }

        public virtual bool CanBeOverridenBy(int eventId)
        {
            return true;
        }

        public virtual void Override(int eventId)
        {
        }

        /// <summary>
        /// A second Play while running stops the previous coroutine first, so at most one routine
        /// runs per behaviour.
        /// </summary>
        public virtual void Play(IEventData data)
        {
            // Play is ignored unless the avatar state is Alive.
            if (_avatar.AvatarState.CurrentState != AvatarState.State.Alive)
                return;

            IsPlaying = true;

            if (_behaviourRoutine != null)
                StopCoroutine(_behaviourRoutine);

            _behaviourRoutine = StartCoroutine(_BehaviourRoutine(data));
        }

        public virtual void Stop()
        {
            // This returns early when idle, so calling Stop on an idle behaviour changes nothing.
            if (!IsPlaying)
                return;

            if (_behaviourRoutine != null)
                StopCoroutine(_behaviourRoutine);

            IsPlaying = false;
        }

        /// <summary>
        /// The default routine waits one frame and then ends the behaviour; subclasses replace the
        /// body.
        /// </summary>
        protected virtual IEnumerator _BehaviourRoutine(IEventData data)
        {
            yield return null;
            Stop();
        }

        public virtual void ResourceChangedHandler(AvatarState.Resource resource, float previous, float current, float max)
        {
        }

        /// <summary>
        /// The instance's name is copied from the prefab to drop Unity's (Clone) suffix. A null
        /// prefab is logged and yields null.
        /// </summary>
        public static AvatarBehaviour CreateBehaviour(AvatarBehaviour prefab, Transform parent)
        {
            if (prefab)
            {
                AvatarBehaviour behaviour = Instantiate(prefab.gameObject).GetComponent<AvatarBehaviour>();
                behaviour.gameObject.name = prefab.gameObject.name;
                if (parent)
                    behaviour.transform.SetParent(parent);

                behaviour.transform.Defaults(true, true, true);
                return behaviour;
            }
            else
            {
                Debug.LogError("Behaviour prefab null reference!");
                return null;
            }
        }

        public virtual void Configure(PlayerParameters parameters)
        {
        }
    }
}
