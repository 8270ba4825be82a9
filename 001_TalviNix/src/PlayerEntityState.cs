/*
 * Each property keeps its value in a private backing field, and its setter compares before it
 * stores, so assigning the current value again stores nothing and does not call Changed. Changed
 * is given the property's name as text. Triggers have no backing state and call their event
 * directly, so a trigger with no subscribers does nothing.
 */
using UnityEngine;

namespace TalviNix
{
    /// <summary>
    /// The IPlayerEntityState of an entity: a property set to a new value runs its callbacks; a
    /// trigger runs its event handlers.
    /// </summary>
    public class PlayerEntityState : Bolt.NetworkState, IPlayerEntityState
    {
        Vector2 _movement;
        int _comboPhase;
        Vector3 _evade;
        Vector3 _target;
        Quaternion _geometryRotation;
        Vector3 _geometryPosition;

        /// <summary>
        /// A get-only property that is initialized once, so every reader gets the same
        /// NetworkTransform for the life of this state.
        /// </summary>
        public Bolt.NetworkTransform Transform { get; } = new Bolt.NetworkTransform();

        public Vector2 Movement
        {
            get { return _movement; }
            set
            {
                // Unity's != for Vector2 is approximate, so setting (0.5, 0) to (0.500001, 0)
                // counts as equal, a squared distance of 1e-12, and stores nothing.
                if (_movement != value)
                {
                    _movement = value;
                    Changed("Movement");
                }
            }
        }

        public int ComboPhase
        {
            get { return _comboPhase; }
            set
            {
                // Integers compare exactly, so any different phase, such as 1 to 2, reports a
                // change.
                if (_comboPhase != value)
                {
                    _comboPhase = value;
                    Changed("ComboPhase");
                }
            }
        }

        public Vector3 Evade
        {
            get { return _evade; }
            set
            {
                if (_evade != value)
                {
                    _evade = value;
                    Changed("Evade");
                }
            }
        }

        public Vector3 Target
        {
            get { return _target; }
            set
            {
                if (_target != value)
                {
                    _target = value;
                    Changed("Target");
                }
            }
        }

        public Quaternion GeometryRotation
        {
            get { return _geometryRotation; }
            set
            {
                // Unity compares quaternions by their dot product against a tolerance. A tiny
                // rotation change stores nothing, but -q, which is the same rotation as q, gives a
                // dot product of -1 and counts as a change.
                if (_geometryRotation != value)
                {
                    _geometryRotation = value;
                    Changed("GeometryRotation");
                }
            }
        }

        public Vector3 GeometryPosition
        {
            get { return _geometryPosition; }
            set
            {
                if (_geometryPosition != value)
                {
                    _geometryPosition = value;
                    Changed("GeometryPosition");
                }
            }
        }

        public event System.Action OnPrimaryAttack;
        public event System.Action OnSecondaryAttack;
        public event System.Action OnSpecialAttack;
        public event System.Action OnEvadeTrigger;
        public event System.Action OnSpecialPrimaryTrigger;
        public event System.Action OnSpecialSecondaryTrigger;

        /// <summary>
        /// Runs the subscribers in the order they subscribed; with none subscribed, the null check
        /// makes it a no-op.
        /// </summary>
        public void PrimaryAttack()
        {
            if (OnPrimaryAttack != null)
            {
                OnPrimaryAttack();
            }
        }

        public void SecondaryAttack()
        {
            if (OnSecondaryAttack != null)
            {
                OnSecondaryAttack();
            }
        }

        public void SpecialAttack()
        {
            if (OnSpecialAttack != null)
            {
                OnSpecialAttack();
            }
        }

        /// <summary>
        /// Separate from the Evade property: firing it stores nothing and does not call Changed.
        /// </summary>
        public void EvadeTrigger()
        {
            if (OnEvadeTrigger != null)
            {
                OnEvadeTrigger();
            }
        }

        public void SpecialPrimaryTrigger()
        {
            if (OnSpecialPrimaryTrigger != null)
            {
                OnSpecialPrimaryTrigger();
            }
        }

        public void SpecialSecondaryTrigger()
        {
            if (OnSpecialSecondaryTrigger != null)
            {
                OnSpecialSecondaryTrigger();
            }
        }
    }
}
