using UnityEngine;

namespace TalviNix
{
    /// <summary>
    /// Marks the height of the plane the in-world HUD is drawn on; things that must sit on it
    /// read its position.
    /// </summary>
    public class HudPlane : MonoBehaviour
    {
        public static HudPlane instance;

        private void Awake()
        {
            instance = this;
        }

        private void OnDestroy()
        {
            if (instance == this)
            {
                instance = null;
            }
        }

        public Vector3 GetPosition()
        {
            return transform.position;
        }
    }
}
