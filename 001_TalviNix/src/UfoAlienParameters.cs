/*
 * Settings asset for the UFO alien hazard: gun turn speed, bullet count, speed, firing interval
 * and spacing, plus rest and annoyed durations, created from the editor asset menu.
 */
using UnityEngine;

namespace TalviNix
{
    [CreateAssetMenu(fileName = "UfoAlienParameters", menuName = "TalviNix/Config/Hazards/UfoAlien")]
    public class UfoAlienParameters : HazardParameters
    {
        [Header("UFO Alien")]
        public float gunTurnSpeed = 40f;
        public int bullets = 5;
        public float bulletSpeed = 50f;
        public float shootEvery = 0.5f;
        public float bulletsOffset = 0.1f;

        public float restDuration = 5f;
        public float annoyedTime = 2f;
    }
}
