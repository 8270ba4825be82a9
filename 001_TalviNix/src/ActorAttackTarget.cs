/*
 * Makes a non-player actor selectable by the targeting system. Setup binds the actor and an
 * optional shield, records the actor's id, registers with the targeting manager and fires
 * OnRegister. Unregister, which OnDestroy also runs, fires OnUnregister, removes the registration
 * and drops the actor. The query overrides answer from the bound actor and return false or null
 * once it is gone, while the entity id and a lazily cached team id outlive the actor.
 */
using UnityEngine;

namespace TalviNix
{
    [DisallowMultipleComponent]
    public class ActorAttackTarget : AttackTarget
    {
        [Utils.EnumFlags]
        public TargetAffiliation targetAffiliation;
        public float ballisitcHeight = 1f;
        public float collisionRadius = 2f;

        private int _teamId = -1;
        private Actor _actor;
        private IShieldable _shieldable;
        private EntityId _assignedId;

        public Actor Actor
        {
            get { return _actor; }
        }

        public void Setup(Actor actor, IShieldable shieldable = null)
        {
            _shieldable = shieldable;
            _actor = actor;
            // Copied here so GetEntityId still answers after Unregister has cleared the actor.
            _assignedId = actor.Id;


            GameManagers.Targeting.RegisterTarget(this);
            if (OnRegister != null) OnRegister();
        }

        public override Vector3 GetBallisticPoint()
        {
            // Aims at a point above the pivot: at position (2,0,5) with height 1 this yields
            // (2,1,5).
            return transform.position + Vector3.up * ballisitcHeight;
        }

        public override float GetTargetWidth()
        {
            return collisionRadius;
        }

        public override bool IsViable()
        {
            //If actor is null, return false
            if (_actor == null) return false;

            // Dead and Inactive actors are excluded; any other state counts as viable.
            if (_actor.State == Actor.States.Dead || _actor.State == Actor.States.Inactive)            
                return false;            

            return true;
        }

        public override IShieldable GetShieldable()
        {
            if (_actor == null) return null;
            return _shieldable;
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
            if (_actor == null)
            {
                _actor = null;
            }
            // Fires on every call, not only the first, since nothing before it checks whether the
            // target was already unregistered.
            if (OnUnregister != null) OnUnregister();

            if (GameManagers.Targeting)
            {
                GameManagers.Targeting.UnregisterTarget(this);
            }

            _actor = null;
        }

        public override int GetTeamId()
        {
            // -1 marks an unresolved team. The first call resolves it and caches the result, so
            // later owner changes are not seen, and a call made before Setup fixes the team at 0.
            if (_teamId == -1)
            {
                if (_actor == null)
                {
                    _teamId = 0;
                    return _teamId;
                }

                PlayerEntity pe = PlayerEntity.GetPlayerEntity(_actor.ownerId);
                if (pe != null)
                {
                    _teamId = pe.character.RoomPlayer.TeamId;
                }
                else
                {
                    _teamId = 0;
                }
            }

            return _teamId;
        }

        public override EntityId GetEntityId()
        {
            return _assignedId;
        }

        public override ModifierStack GetModifierStack()
        {
            if (_actor == null) return null;

            return _actor.ModifierStack;
        }
    }
}
