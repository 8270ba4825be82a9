/*
 * Freezes a hero for the life of the modifier. On begin it stops any evade in progress and raises
 * the controller's movement and evade disabling counters. Each run it keeps the icicle at the
 * avatar's position. On end it lowers exactly the counters Begin raised and destroys the icicle.
 * Because these are counters and not booleans, Begin and End must stay paired so the counts return
 * to their earlier values.
 */
using UnityEngine;

namespace TalviNix
{
    public class HeroModifierEffect_Freeze : ModifierEffect
    {
        [Header("References")]
        public Transform icicleTransform;
    
        [Header("Parameters")]
        public AnimationCurve heightCurve;

        private float _normalMoveSpeed;
        private float _normalStrafeSpeed;
        private float _normalReverseSpeed;
        
        private HeroController _controller;
        private HeroBehaviour_Evade _evadeBeh;
        private bool _evadeCancelled;
        
        protected override void Begin()
        {
            var heroStack = _modifierStack as HeroModifierStack;
            if (heroStack)
            {
                _controller = heroStack.GetHeroController();
                _evadeBeh = heroStack.GetAvatarState().avatar.GetBehaviour<HeroBehaviour_Evade>();
            }
            if (_controller)
            {
                // Cancelling a running evade also blocks actions and rotation. _evadeCancelled
                // records this so End undoes those two counters as well.
                if (_evadeBeh && _evadeBeh.IsPlaying)
                {
                    _evadeBeh.Stop();
                    _evadeCancelled = true;
                    _controller.AvatarEventsDisablingFlags++;
                    _controller.RotationDisablingFlags++;
                }
                _controller.MovementDisablingFlags++;
                _controller.EvadeDisablingFlags++;
            }
            else
            {
                // Without a controller the evade is still stopped, but no counter is touched, so
                // End has nothing to undo either.
                if (_evadeBeh && _evadeBeh.IsPlaying)
                {
                    _evadeBeh.Stop();
                }
            }
        }

        protected override void Run()
        {
            base.Run();
            // Only the position is copied, so the icicle follows the avatar without taking on its
            // rotation.
            icicleTransform.position = transform.position;
        }

        public override void End()
        {
            if (_controller)
            {
                // The action and rotation flags are decremented only if Begin raised them, because the
                // evade branch raises them only when an evade was playing.
                if (_evadeCancelled)
                {
                    _controller.AvatarEventsDisablingFlags--;
                    _controller.RotationDisablingFlags--;
                    _evadeCancelled = false;
                }
                _controller.MovementDisablingFlags--;
                _controller.EvadeDisablingFlags--;
            }
            Destroy(icicleTransform.gameObject);
            base.End();
        }
    }
}
