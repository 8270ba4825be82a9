/*
 * Color tween for a UI Graphic. The context remembers the graphic, its color at creation, and the
 * start color and delta captured when the tween begins. The target color comes from the animator's
 * ColorableColor when the flag allows it and that color differs from default(Color); otherwise it
 * comes from the asset's color.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TalviNix.UI
{
    public class TweenColorContext : TweenContext
    {
        public Graphic graphic;
        public Color startColor;
        public Color defaultColor;
        public Color delta;
        public TweenColor tweenColor;

        /// <summary>
        /// When a TweenColor is attached, a ColorableColor that differs from default(Color) takes
        /// precedence over the color recorded at creation; otherwise the recorded color is used.
        /// </summary>
        public Color _GetDefaultColor()
        {
            if (tweenColor)
            {
                if (animator.ColorableColor != new Color())
                {
                    return animator.ColorableColor;
                }
            }

            return defaultColor;
        }
    }

    [CreateAssetMenu(fileName = "TweenColor", menuName = "TalviNix/UI/Tween/Color")]
    public class TweenColor : TweenAnimation
    {
        public Color color;
        public bool overridenByAnimatorColor;

        Color _c = Color.black;

        Color _GetTargetColor(TweenAnimator anim)
        {
            if(overridenByAnimatorColor)
            {
                if(anim.ColorableColor != new Color())
                {
                    return anim.ColorableColor;
                }
            }

            return color;
        }

        public override TweenContext CreateContext(TweenAnimator animator, TweenAnimator.Tween tweenData)
        {
            TweenColorContext context = new TweenColorContext
            {
                animator = animator,
                tween = tweenData,
                currentTime = 0,
                startColor = Color.black,
                graphic = tweenData.target.GetComponent<Graphic>()
            };

            // Throws at creation, which TweenAnimator.Awake triggers, when the target has no
            // Graphic.
            if (context.graphic == null)
                throw new System.Exception("Tween color animation cannot find the graphic target!");

            context.defaultColor = context.graphic.color;

            return context;
        }

        public override void InitContext()
        {
            if (context == null)
                throw new System.Exception("Context not set for scale tween animation!");

            TweenColorContext __context = context as TweenColorContext;

            __context.startColor = __context.graphic.color;
            // Delta is the target color minus the current color: going from (1,1,1,1) to (1,0,0,1)
            // gives (0,-1,-1,0), which the easing applies over duration.
            __context.delta = _GetTargetColor(__context.animator) - __context.startColor;
        }

        public override bool Interpolate()
        {
            TweenColorContext __context = context as TweenColorContext;

            if (context.currentTime < duration)
            {
                Equations.ChangeColor(out _c, context.currentTime, __context.startColor, __context.delta, duration, interpolationCurve);
                __context.graphic.color = _c;
                return true;
            }
            else
            {
                // Once currentTime reaches duration, the exact target color is set, so the end
                // state is the target even when a frame overshoots duration.
                __context.graphic.color = _GetTargetColor(__context.animator);
                return false;
            }
        }

        public override void RestoreDefaults()
        {
            TweenColorContext __context = context as TweenColorContext;

            __context.graphic.color = __context._GetDefaultColor();
        }
    }
}
