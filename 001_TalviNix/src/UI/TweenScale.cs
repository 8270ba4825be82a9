/*
 * Scale tween on a target's localScale. The context holds the scale at creation for
 * RestoreDefaults, plus the start scale and the delta to endScale captured when the tween begins.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TalviNix.UI
{
    public class TweenScaleContext : TweenContext
    {
        public Vector3 defaultScale;
        public Vector3 startScale;
        public Vector3 delta;
    }

    [CreateAssetMenu(fileName = "TweenScale", menuName = "TalviNix/UI/Tween/Scale")]
    public class TweenScale : TweenAnimation
    {
        public Vector3 endScale;
        /// <summary>
        /// Scratch output for the easing call; it lives on the shared asset, not on the context.
        /// </summary>
        Vector3 _v = Vector3.zero;

        public override TweenContext CreateContext(TweenAnimator animator, TweenAnimator.Tween tweenData)
        {
            TweenContext context = new TweenScaleContext
            {
                animator = animator,
                tween = tweenData,
                currentTime = 0,
                startScale = Vector3.one,
                defaultScale = tweenData.target.localScale
            };

            return context;
        }

        /// <summary>
        /// Delta is always absolute: from scale (1,1,1) to endScale (2,2,1) it is (1,1,0), which is
        /// added in proportion to eased progress.
        /// </summary>
        public override void InitContext()
        {
            if (context == null)
                throw new System.Exception("Context not set for scale tween animation!");

            (context as TweenScaleContext).startScale = context.tween.target.localScale;
            (context as TweenScaleContext).delta = endScale - context.tween.target.localScale;
        }

        public override bool Interpolate()
        {
            if (context.currentTime < duration)
            {
                Equations.ChangeVector(out _v, context.currentTime, (context as TweenScaleContext).startScale, (context as TweenScaleContext).delta, duration, interpolationCurve);
                context.tween.target.localScale = _v;
                return true;
            }
            else
            {
                // Sets endScale once currentTime reaches duration, so the last frame lands exactly
                // on the target before returning false.
                context.tween.target.localScale = endScale;
                return false;
            }
        }

        public override void RestoreDefaults()
        {
            context.tween.target.localScale = (context as TweenScaleContext).defaultScale;
        }
    }
}
