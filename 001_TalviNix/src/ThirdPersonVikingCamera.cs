using UnityEngine;

namespace TalviNix
{
    /// <summary>
    /// Camera behind a single viking; the hero's third-person input hands it the look stick as InputLook.
    /// </summary>
    public class ThirdPersonVikingCamera : GameCamera
    {
        public Vector2 InputLook { get; set; }
    }
}
