using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace TalviNix
{
    /// <summary>
    /// Small helpers on Unity types used all over the game.
    /// </summary>
    public static class Extensions
    {
        public static Vector3 WithX(this Vector3 v, float x = 0f)
        {
            v.x = x;
            return v;
        }

        public static Vector3 WithY(this Vector3 v, float y = 0f)
        {
            v.y = y;
            return v;
        }

        public static Vector3 WithZ(this Vector3 v, float z = 0f)
        {
            v.z = z;
            return v;
        }

        public static Vector2 WithX(this Vector2 v, float x = 0f)
        {
            v.x = x;
            return v;
        }

        public static Vector2 WithY(this Vector2 v, float y = 0f)
        {
            v.y = y;
            return v;
        }

        public static Color WithA(this Color c, float a)
        {
            c.a = a;
            return c;
        }

        /// <summary>
        /// Writes the vector's x and y into the x and z of target; its y is left as it was.
        /// </summary>
        public static void ToXZ(this Vector2 v, ref Vector3 target)
        {
            target.x = v.x;
            target.z = v.y;
        }

        public static Vector3 ToVector3(this Color c)
        {
            return new Vector3(c.r, c.g, c.b);
        }

        public static Color ToColor(this Vector3 v, float a = 1f)
        {
            return new Color(v.x, v.y, v.z, a);
        }

        /// <summary>
        /// Puts the transform back on its parent's origin, unrotated and at scale one; each flag
        /// picks one of the three. With localOnly false the position and rotation are set in world
        /// space instead.
        /// </summary>
        public static void Defaults(this Transform t, bool position = true, bool rotation = true, bool scale = true, bool localOnly = true)
        {
            if (position)
            {
                if (localOnly)
                {
                    t.localPosition = Vector3.zero;
                }
                else
                {
                    t.position = Vector3.zero;
                }
            }
            if (rotation)
            {
                if (localOnly)
                {
                    t.localRotation = Quaternion.identity;
                }
                else
                {
                    t.rotation = Quaternion.identity;
                }
            }
            if (scale)
            {
                t.localScale = Vector3.one;
            }
        }

        /// <summary>
        /// Sets the local scale that gives the transform this scale in the world, under its
        /// parents' scale.
        /// </summary>
        public static void SetGlobalScale(this Transform t, Vector3 scale)
        {
            Vector3 parentScale = t.parent != null ? t.parent.lossyScale : Vector3.one;
            t.localScale = new Vector3(
                parentScale.x != 0f ? scale.x / parentScale.x : scale.x,
                parentScale.y != 0f ? scale.y / parentScale.y : scale.y,
                parentScale.z != 0f ? scale.z / parentScale.z : scale.z);
        }

        /// <summary>
        /// Tints the whole trail; each end keeps its own alpha, so a fading trail still fades.
        /// </summary>
        /// <summary>
        /// Makes an empty child object, placed at the parent's origin.
        /// </summary>
        public static Transform CreateChild(this Transform parent, string name)
        {
            Transform child = new GameObject(name).transform;
            child.SetParent(parent, false);
            child.Defaults();
            return child;
        }

        public static void SetColor(this TrailRenderer trail, Color color)
        {
            trail.startColor = color.WithA(trail.startColor.a);
            trail.endColor = color.WithA(trail.endColor.a);
        }

        /// <summary>
        /// Multiplies both ends of the trail's colour by the colour, alpha included; white leaves
        /// the trail unchanged.
        /// </summary>
        public static void MultiplyGradientsByColor(this TrailRenderer trail, Color color)
        {
            trail.startColor *= color;
            trail.endColor *= color;
        }

        /// <summary>
        /// Puts the list in a random order, in place.
        /// </summary>
        public static void Shuffle<T>(this List<T> list)
        {
            for (int i = list.Count - 1; i > 0; i--)
            {
                int j = Random.Range(0, i + 1);
                T tmp = list[i];
                list[i] = list[j];
                list[j] = tmp;
            }
        }

        /// <summary>
        /// Takes the group's alpha from one value to the other over time seconds along the curve
        /// (straight when there is none); run it as a coroutine.
        /// </summary>
        public static IEnumerator Fade(this CanvasGroup group, float time, AnimationCurve curve, float from, float to)
        {
            for (float t = 0f; t < time; t += Time.deltaTime)
            {
                float k = t / time;
                group.alpha = Mathf.LerpUnclamped(from, to, curve != null ? curve.Evaluate(k) : k);
                yield return null;
            }
            group.alpha = to;
        }

        /// <summary>
        /// Where a world point shows on the canvas as seen by the camera, measured from the
        /// canvas centre in the canvas's own units.
        /// </summary>
        public static Vector3 WorldToCanvasPosition(this Canvas canvas, RectTransform canvasRect, Camera camera, Vector3 worldPosition)
        {
            Vector3 viewport = camera.WorldToViewportPoint(worldPosition);
            Rect rect = canvasRect.rect;
            return new Vector3((viewport.x - 0.5f) * rect.width, (viewport.y - 0.5f) * rect.height, 0f);
        }
    }
}
