// Stand-in for Unity's UnityEngine.LayerMask (bit mask of layers; the layer names the host gives).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [Serializable]
    public struct LayerMask
    {
        [SerializeField] private int m_Mask;

        // Unity's built-in layers; a host may name more with Hosting.Host.SetLayerName.
        internal static readonly string[] Names = new string[32];

        static LayerMask() { ResetNames(); }

        internal static void ResetNames()
        {
            Array.Clear(Names, 0, Names.Length);
            Names[0] = "Default";
            Names[1] = "TransparentFX";
            Names[2] = "Ignore Raycast";
            Names[4] = "Water";
            Names[5] = "UI";
        }

        public int value { get => m_Mask; }

        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };
        public static int NameToLayer(string layerName)
        {
            for (int i = 0; i < 32; i++) if (Names[i] == layerName) return i;
            return -1;
        }
    }
}
