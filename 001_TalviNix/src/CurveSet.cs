/*
 * Holds a designer-made list of animation curves for callers to fetch at random or by index. It
 * also defines integer index constants into such lists, and a small pool that returns the most
 * recently freed integer id first.
 */
using UnityEngine;
using System.Collections.Generic;

using TalviNix;

namespace TalviNix
{
    [CreateAssetMenu(fileName = "CurveSet", menuName = "TalviNix/Config/Misc/CurveSet")]
    public class CurveSet : ScriptableObject
    {
        public enum BuiltInPresets { Generic }

        public AnimationCurve[] curves;

        public AnimationCurve GetRandomCurve()
        {
            if(curves == null || curves.Length == 0)
            {
                return null;
            }

            // The integer form of Random.Range excludes its upper bound, so three curves give
            // index 0, 1 or 2.
            return curves[Random.Range(0, curves.Length)];
        }

        public AnimationCurve GetCurve(int index = 0)
        {
            // An index at or past the end returns null instead of throwing.
            if(curves == null || index >= curves.Length)
            {
                return null;
            }

            return curves[index];
        }
    }

    /// <summary>
    /// Curve indices into a set; a shake and a vibration come in sets of their own, each
    /// with its curve first.
    /// </summary>
    public static class CurveType
    {
        public const int Shake = 0;
        public const int Vibration = 0;
    }

    public class IdList
    {
        List<int> _ids = new List<int>();

        /// <summary>
        /// Ids come only from FreeId and are taken from the end of the list, so the last freed id
        /// is handed out first. An empty pool returns -1.
        /// </summary>
        public int GetId()
        {
            if(_ids.Count > 0)
            {
                int i = _ids.Count - 1;

                int id = _ids[i];

                _ids.RemoveAt(i);

                return id;
            }

            return -1;
        }

        public void FreeId(int id)
        {
            // No duplicate check is made, so an id freed twice is stored twice.
            _ids.Add(id);

        }
    }
}
