/*
 * Runs a boss's mega-damage state. The routine raises the MegaDamage animation flag and freezes
 * the local boss's controller. On the master it also sets a damage-received multiplier and sends a
 * ganked collision command, then it ends after the configured duration. Stop undoes each step
 * under the same local and master checks. Stun, knockback, bash and another mega damage cannot
 * override the state; stun, knockback, bash, death or mega damage passed to Override end it
 * through Stop.
 */
using System.Collections;
using UnityEngine;

namespace TalviNix
{
    public class BossBehaviour_MegaDamage : AvatarBehaviour
    {
        private AvatarItem.EffectParamsEventData _effectParamsData = new AvatarItem.EffectParamsEventData(1, 0);

        private BossParameters _parameters;

        public override void Setup(Avatar owner)
        {
            base.Setup(owner);
            _parameters = owner.PlayerCharacter.Parameters as BossParameters;
        }

        public override void Play(IEventData data)
        {
            base.Play(data);

            bool isOwner = _avatar.IsLocalPlayer;
        }
        
        public override void Stop()
        {
            base.Stop();
            _avatar.TriggerAnimationEvent((int)BossGeometry.AnimationEvent.MegaDamage, BoolEventData.c_False);

            if (_avatar.IsLocalPlayer)
            {
                // These decrements pair with the increments in _BehaviourRoutine, so the
                // controller's counts stay balanced only when Stop runs once per started routine.
                BossController.instance.RotationDisablers--;
                BossController.instance.MovementDisablers--;
            }

            if (_avatar.AvatarState.isMaster)
            {
                // Restores a damage multiplier of 1 and leaves the ganked collision state.
                _avatar.AvatarState.SetDamageReceiverMultiplier(1f);
                _avatar.AvatarState.PlayerCollision.Execute((int)PlayerCollision_Bread.Command.StopBeingGanked);
            }
        }

        public override bool CanBeOverridenBy(int eventId)
        {
            if ((BossAvatar.AvatarEvent)eventId == BossAvatar.AvatarEvent.Stunned
                || (BossAvatar.AvatarEvent)eventId == BossAvatar.AvatarEvent.Knockback
                || (BossAvatar.AvatarEvent)eventId == BossAvatar.AvatarEvent.Bashed 
                || (BossAvatar.AvatarEvent)eventId == BossAvatar.AvatarEvent.MegaDamage)
            {
                return false;
            }

            return true;
        }

        public override void Override(int eventId)
        {
            base.Override(eventId);

            if ((BossAvatar.AvatarEvent)eventId == BossAvatar.AvatarEvent.Stunned
                || (BossAvatar.AvatarEvent)eventId == BossAvatar.AvatarEvent.Knockback
                || (BossAvatar.AvatarEvent)eventId == BossAvatar.AvatarEvent.Bashed
                || (BossAvatar.AvatarEvent)eventId == BossAvatar.AvatarEvent.Death
                || (BossAvatar.AvatarEvent)eventId == BossAvatar.AvatarEvent.MegaDamage)
            {
                Stop();
            }
        }

        protected override IEnumerator _BehaviourRoutine(IEventData data)
        {
            _avatar.TriggerAnimationEvent((int)BossGeometry.AnimationEvent.MegaDamage, BoolEventData.c_True);

            if (_avatar.IsLocalPlayer)
            {
                // Incrementing lets this disabler stack with others on the controller; zeroing
                // both velocities halts the boss immediately.
                BossController.instance.RotationDisablers++;
                BossController.instance.MovementDisablers++;
                BossController.instance.MyRigidbody.velocity = Vector3.zero;
                BossController.instance.MyRigidbody.angularVelocity = Vector3.zero;
            }
            
            if (_avatar.AvatarState.isMaster)
            {
                // Only the master changes damage intake and collision state, using the multiplier
                // from BossParameters.
                _avatar.AvatarState.SetDamageReceiverMultiplier(_parameters.megaDamageRageMultiplier);
                _avatar.AvatarState.PlayerCollision.Execute((int)PlayerCollision_Bread.Command.GetGanked);
            }
            
            // Ends the state through Stop after megaDamageDuration seconds.
            yield return new WaitForSeconds(_parameters.megaDamageDuration);
            Stop();
        }
    }
}
