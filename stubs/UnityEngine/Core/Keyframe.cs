// Stand-in for Unity's UnityEngine.Keyframe (one key of an AnimationCurve).
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Keyframe
    {
        /// <summary>
        /// The fields are read-only here, whereas Unity lets time, value and both tangents be set
        /// through these properties.
        /// </summary>
        [SerializeField] private float m_Time;
        [SerializeField] private float m_Value;
        [SerializeField] private float m_InTangent;
        [SerializeField] private float m_OutTangent;

        public Keyframe(float time, float value) { m_Time = time; m_Value = value; m_InTangent = 0f; m_OutTangent = 0f; }
        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            m_Time = time; m_Value = value; m_InTangent = inTangent; m_OutTangent = outTangent;
        }

        public float time { get => m_Time; }
        public float value { get => m_Value; }
        public float inTangent { get => m_InTangent; }
        public float outTangent { get => m_OutTangent; }
    }
}
