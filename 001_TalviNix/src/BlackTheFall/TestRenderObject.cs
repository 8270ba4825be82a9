/*
 * Counts OnWillRenderObject calls across all instances in one static, which any instance's Update
 * resets to zero.
 */
using UnityEngine;

namespace BlackTheFall
{
    public class TestRenderObject : MonoBehaviour
    {
        public static int renderedObjects = 0;

        void Update()
        {
            renderedObjects = 0;
        }

        void OnWillRenderObject()
        {
            renderedObjects++;
        }
    }
}
