/*
 * Base sound component for an avatar. Setup subscribes its handlers to the geometry's animator and
 * geometry events and to the weapon's item effect events, so Geometry and Weapon must be set
 * first. OnDestroy removes those subscriptions for whichever sources still exist.
 */
using UnityEngine;

namespace TalviNix
{
    public class AvatarSounds : MonoBehaviour
    {
        protected Avatar _avatar;

        protected virtual void Start()
        {
        }

        protected virtual void Update()
        {
        }

        protected virtual void OnDestroy()
        {
            if (_avatar)
            {
                if (_avatar.Geometry)
                {
                    _avatar.Geometry.OnAnimatorEvent -= AnimatorEventHandler;
                    _avatar.Geometry.OnGeometryEvent -= GeometryEventHandler;
                }

                if (_avatar.Weapon)
                {
                    _avatar.Weapon.OnItemEffectEventReceived -= ItemEffectEvent;
                }
            }

        }

        public virtual void Setup(Avatar avatar)
        {
            _avatar = avatar;

            _avatar.Geometry.OnAnimatorEvent += AnimatorEventHandler;
            _avatar.Geometry.OnGeometryEvent += GeometryEventHandler;
            _avatar.Weapon.OnItemEffectEventReceived += ItemEffectEvent;
        }

        public virtual void AddEventSounds(string eventName, AudioClipList clipList)
        {
        }

        /// <summary>
        /// Routes a sound name through the animator-event handler, so code can trigger the same
        /// sounds an animation event would.
        /// </summary>
        public void PlayEvent(string name)
        {
            AnimatorEventHandler(name);
        }

        protected virtual void AnimatorEventHandler(string name) { }
        public virtual void GeometryEventHandler(int eventId, IEventData data) { }
        protected virtual void ItemEffectEvent(int eventId, IEventData data) { }
    }
}
