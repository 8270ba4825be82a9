/*
 * Holds per-object settings that WeatherAnim reads for objects inside its trigger to decide how
 * strongly they shake the foliage.
 */
using UnityEngine;

namespace TalviNix
{
    public class FoliageActor : MonoBehaviour
    {
        public bool actorShakesGrass = true;
        public float actorShakeRadius = 2f;

        public float actorShakeAmplitude = 1f;
        public float travelToShakeGrass = 0.1f;
        public float speedToShakeGrass = 0.1f;
        public float actorStopSpeed = 1f;
    }
}
