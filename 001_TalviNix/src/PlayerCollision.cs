/*
 * Groups a player's child colliders and damage receivers so they can be switched on and off
 * together, caching each list from GetComponentsInChildren on first access. Setting
 * CollidersActive or DmgReceiversActive enables or disables every cached component and raises the
 * matching callback, but only when the value actually changes. The class also derives a horizontal
 * radius from the colliders, uses a collision footprint for distance queries, and answers shield
 * questions by asking each damage receiver.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace TalviNix
{
    public class PlayerCollision : MonoBehaviour, IShieldable
    {
        public AvatarState owner;

        public Action<PlayerCollision> OnCollidersStateChanged;
        public Action<PlayerCollision> OnDmgReceiversStateChanged;

        /// <summary>
        /// Both flags start true, so assigning true before any false returns early and leaves the
        /// components' enabled state untouched.
        /// </summary>
        protected bool _collidersActive = true;
        private bool _receiversActive = true;

        private List<Collider> _colliders;
        private float _radius;
        private CollisionFootprint _footprint;
        private List<DamageReceiver> _dmgReceivers;

        public virtual bool CollidersActive
        {
            get
            {
                return _collidersActive;
            }
            set
            {
                if (_collidersActive == value) // has already been set to the desired state
                {
                    return;
                }
                foreach (var collider in Colliders)
                {
                    collider.enabled = value;
                }
                _collidersActive = value;
                if (OnCollidersStateChanged != null)
                {
                    OnCollidersStateChanged(this);
                }
            }
        }

        public List<Collider> Colliders
        {
            get
            {
                // The list is filled only once, so colliders added to children later are not
                // included.
                if (_colliders == null)
                {
                    _colliders = new List<Collider>();
                    var all = GetComponentsInChildren<Collider>();
                    foreach (var r in all)
                    {
                        _colliders.Add(r);
                    }
                }
                return _colliders;
            }
        }

        public float Radius
        {
            get
            {
                // Zero also means "not computed", so a result of zero (for example, only
                // non-vertical capsules) is recomputed on every access.
                if (_radius == 0f && Colliders != null && Colliders.Count != 0)
                {
                    float radius = 0f;
                    for (int i = 0; i < Colliders.Count; i++)
                    {
                        // Sphere radii and the radii of capsules along the Y axis (direction 1)
                        // are local, unscaled component values. Boxes use the half-widths of their
                        // world-space bounds instead.
                        var s = Colliders[i] as SphereCollider;
                        if (s && s.radius > radius)
                        {
                            radius = s.radius;
                        }
                        var c = Colliders[i] as CapsuleCollider;
                        if (c && c.direction == 1 && c.radius > radius)
                        {
                            radius = c.radius;
                        }
                        var b = Colliders[i] as BoxCollider;
                        if (b)
                        {
                            // Example: world bounds extents of (0.5, 2, 0.8) give 0.8; the height
                            // is ignored.
                            var mag = Colliders[i].bounds;
                            float r = Mathf.Max(mag.extents.x, mag.extents.z); // we care about the widest radius
                            if (r > radius)
                            {
                                radius = r;
                            }
                        }
                    }
                    _radius = radius;
                }
                return _radius;
            }

        }
        public CollisionFootprint Footprint
        {
            get
            {
                if (_footprint == null)
                {
                    // If no footprint exists, this search repeats on every access.
                    _footprint = GetComponentInChildren<CollisionFootprint>();
                }
                return _footprint;
            }
        }

        public bool DmgReceiversActive
        {
            get
            {
                return _receiversActive;
            }
            set
            {
                // This is the same early return as in CollidersActive, so listeners hear only real
                // changes.
                if (_receiversActive == value)
                {
                    return;
                }

                foreach (var r in DmgReceivers)
                {
                    r.enabled = value;
                }
                _receiversActive = value;

                if (OnDmgReceiversStateChanged != null)
                {
                    OnDmgReceiversStateChanged(this);
                }
            }
        }
        public List<DamageReceiver> DmgReceivers
        {
            get
            {
                // The list is filled only once, so receivers added to children later are not
                // included.
                if (_dmgReceivers == null)
                {
                    _dmgReceivers = new List<DamageReceiver>();
                    var all = GetComponentsInChildren<DamageReceiver>();
                    foreach (var r in all)
                    {
                        _dmgReceivers.Add(r);
                    }
                }
                return _dmgReceivers;
            }
        }


        /// <summary>
        /// The player counts as shielded if any one of its damage receivers reports a shield.
        /// </summary>
        public bool IsShielded
        {
            get
            {
                for (int i = DmgReceivers.Count - 1; i >= 0; i--)
                {
                    if (DmgReceivers[i].IsShielded)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public EntityId OwnerId
        {
            // This requires owner to be assigned; the id comes from that avatar state.
            get
            {
                return owner.Id;
            }
        }

        /// <summary>
        /// The base does nothing; subclasses react to numeric command ids.
        /// </summary>
        public virtual void Execute(int commandId)
        {
        }


        public virtual float GetDistanceToFootprint(Vector3 position, out bool inside)
        {
            var footprint = Footprint;
            // With no footprint, the method logs an error and returns float.MaxValue with inside
            // false, so the result compares as farther than any real distance.
            if (footprint == null)
            {
                Debug.LogErrorFormat("Cannot find collision footprint on {0}", name);
                inside = false;
                return float.MaxValue;
            }
            return footprint.GetDistance(position, out inside);
        }


        public void ToEachDamageReceiver(Action<DamageReceiver> action)
        {
            if (action == null)
            {
                return;
            }

            // The DmgReceivers getter is read first, which fills _dmgReceivers before it is
            // indexed. The action then receives the receivers in reverse order.
            for (int i = DmgReceivers.Count - 1; i >= 0; i--)
            {
                action(_dmgReceivers[i]);
            }
        }

        public bool ShieldedBy(HeroModifier_Shield shieldholder)
        {
            // The loop stops at the first receiver shielded by this holder; as above, the getter
            // fills the cached list before it is indexed.
            for (int i = DmgReceivers.Count - 1; i >= 0; i--)
            {
                if (_dmgReceivers[i].ShieldedBy(shieldholder))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
