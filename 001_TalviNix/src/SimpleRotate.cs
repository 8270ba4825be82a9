using UnityEngine;

namespace TalviNix
{
    /// <summary>
    /// Spins its object at a constant rate about its local axes while RotateEnabled; enabling the
    /// object turns the spin back on.
    /// </summary>
    public class SimpleRotate : MonoBehaviour
    {
        /// <summary>
        /// Degrees a second about the local x, y and z axes.
        /// </summary>
        public Vector3 speed = new Vector3(0f, 90f, 0f);

        public bool RotateEnabled { get; set; } = true;

        private void OnEnable()
        {
            RotateEnabled = true;
        }

        private void Update()
        {
            if (RotateEnabled)
            {
                transform.Rotate(speed * Time.deltaTime, Space.Self);
            }
        }
    }
}
