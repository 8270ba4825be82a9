// Stand-in for Unity's physics enums: QueryTriggerInteraction, ForceMode, RigidbodyConstraints, RigidbodyInterpolation, CollisionDetectionMode.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Unity also defines Collide, which this stub lacks.
    /// </summary>
    public enum QueryTriggerInteraction
    {
        UseGlobal = 0,
        Ignore = 1
    }

    public enum ForceMode
    {
        Force = 0,
        Acceleration = 5,
        Impulse = 1,
        VelocityChange = 2
    }

    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0,
        FreezePositionX = 2,
        FreezePositionY = 4,
        FreezePositionZ = 8,
        FreezeRotationX = 16,
        FreezeRotationY = 32,
        FreezeRotationZ = 64,
        FreezePosition = 14,
        FreezeRotation = 112
    }

    public enum RigidbodyInterpolation
    {
        None = 0,
        Interpolate = 1
    }

    /// <summary>
    /// Unity also defines Continuous and ContinuousSpeculative.
    /// </summary>
    public enum CollisionDetectionMode
    {
        Discrete = 0,
        ContinuousDynamic = 2
    }
}
