// Stand-in for the particle field asset's PAParticleField: a field of drifting particles; its count, turbulence and stretch are kept (nothing is drawn).
using UnityEngine;

public class PAParticleField : MonoBehaviour
{
    public int particleCount = 8000;
    public float turbulenceFrequency = 0.1f;
    public float speedScaleMultiplier = 1f;
}
