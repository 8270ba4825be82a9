/*
 * Position tween on a target's localPosition. The context keeps the position at creation for
 * RestoreDefaults, along with the start position and delta captured when the tween begins.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TalviNix.UI
{
    public class TweenPositionContext : TweenContext
    {
        public Vector3 defaultPos;
        public Vector3 startPos;
        public Vector3 delta;
    }

    [CreateAssetMenu(fileName = "TweenPosition", menuName = "TalviNix/UI/Tween/Position")]
    public class TweenPosition : TweenAnimation
    {
        public Vector3 endPosition;

        /// <summary>
        /// When set, endPosition is an offset from the start position; otherwise it is an absolute
        /// local position.
        /// </summary>
        public bool relative;
        Vector3 _v = Vector3.zero;

        public override TweenContext CreateContext(TweenAnimator animator, TweenAnimator.Tween tweenData)
        {
            TweenContext context = new TweenPositionContext
            {
                animator = animator,
                tween = tweenData,
                currentTime = 0,
                startPos = Vector3.zero,
                defaultPos = tweenData.target.localPosition
            };

            return context;
        }

        /// <summary>
        /// Delta example: from start (2,0,0) with endPosition (10,5,0), absolute mode gives (8,5,0)
        /// while relative mode gives (10,5,0).
        /// </summary>
        public override void InitContext()
        {
            if (context == null)
                throw new System.Exception("Context not set for position tween animation!");

            (context as TweenPositionContext).startPos = context.tween.target.localPosition;
            (context as TweenPositionContext).delta = relative ? endPosition : endPosition - context.tween.target.localPosition;
        }

        public override bool Interpolate()
        {
            if (context.currentTime < duration)
            {
                Equations.ChangeVector(out _v, context.currentTime, (context as TweenPositionContext).startPos, (context as TweenPositionContext).delta, duration, interpolationCurve);
                context.tween.target.localPosition = _v;
                return true;
            }
            else
            {
                // The final position is not set on completion, so the target keeps the last
                // interpolated value.
                return false;
            }
        }

        public override void RestoreDefaults()
        {
            context.tween.target.localPosition = (context as TweenPositionContext).defaultPos;
        }
    }
}
