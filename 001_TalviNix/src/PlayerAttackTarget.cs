/*
 * Makes a player avatar selectable by the targeting system. Setup binds the avatar state and its
 * collision component, records the id and registers the target. Unregister, which OnDestroy also
 * runs, notifies listeners and removes the registration once. Queries read live avatar data on
 * each call and fall back to defaults after the avatar state is cleared.
 */
using UnityEngine;

namespace TalviNix
{
    [DisallowMultipleComponent]
    public class PlayerAttackTarget : AttackTarget
    {
        [TalviNix.Utils.EnumFlags]
        public TargetAffiliation targetAffiliation;
        public float ballisticHeight = 1f;

        private PlayerCollision _pCol;
        private EntityId _assignedId;

        private AvatarState _as;
        public AvatarState AvatarState
        {
            get { return _as; }
        }

        public virtual void Setup(AvatarState avatarState)
        {
            _as = avatarState;
            _pCol = avatarState.PlayerCollision;
            // Reads back through the property, so it must follow the assignment of _as above.
            _assignedId = AvatarState.Id;

            GameManagers.Targeting.RegisterTarget(this);
            if (OnRegister != null) OnRegister();
        }

        public override Vector3 GetBallisticPoint()
        {
            return transform.position + Vector3.up * ballisticHeight;
        }

        public override float GetTargetWidth()
        {
            if (_as)
            {
                // Uses the collision radius while bound, otherwise a default width of 1.
                return _pCol.Radius;
            }

            return 1f;
        }

        public override bool IsViable()
        {
            // All three must hold: an avatar is bound, its colliders are active and its owner is
            // Alive.
            return _as && _pCol.CollidersActive && _pCol.owner.CurrentState == AvatarState.State.Alive;
        }

        public override IShieldable GetShieldable()
        {
            // The collision component itself serves as the shield, and Unregister does not clear
            // it.
            return _pCol;
        }

        public override TargetAffiliation GetTargetAffiliation()
        {
            return targetAffiliation;
        }

        void OnDestroy()
        {
            Unregister();
        }

        public void Unregister()
        {
            // Returns early once cleared, so OnUnregister fires at most once per Setup.
            if (_as == null)
            {
                return;
            }

            if (OnUnregister != null) OnUnregister();

            if (GameManagers.Targeting)
            {
                GameManagers.Targeting.UnregisterTarget(this);
            }

            _as = null;
        }

        public override int GetTeamId()
        {
            // Not cached: the team is read from the player's room entry on every call, with 0 when
            // unbound.
            if (_as)
            {
                return _as.player.character.RoomPlayer.TeamId;
            }
            return 0;
        }

        public override EntityId GetEntityId()
        {
            return _assignedId;
        }

        public override ModifierStack GetModifierStack()
        {
            if (_as)
            {
                return _as.ModifierStack;
            }
            return null;
        }
    }
}
