/*
 * Abstract base for anything the targeting system can aim at, declaring the queries each target
 * answers plus register and unregister callbacks that subclasses invoke.
 */
using System;
using UnityEngine;

namespace TalviNix
{
    public abstract class AttackTarget : MonoBehaviour
    {
        public Action OnRegister;
        public Action OnUnregister;

        public abstract EntityId GetEntityId();
        public abstract Vector3 GetBallisticPoint();
        public abstract float GetTargetWidth();
        public abstract bool IsViable();
        public abstract IShieldable GetShieldable();
        public abstract TargetAffiliation GetTargetAffiliation();
        public abstract int GetTeamId();
        public abstract ModifierStack GetModifierStack();

        public virtual bool IsShielded()
        {
            // No shield component means not shielded; otherwise the shield's own flag decides.
            if (GetShieldable() == null) return false;

            return GetShieldable().IsShielded;
        }
    }
}
