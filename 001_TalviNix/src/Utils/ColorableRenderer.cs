/*
 * Pairs a renderer with the materials on it that can be coloured.
 */
using System;
using UnityEngine;

namespace TalviNix.Utils
{
    [Serializable]
    public struct ColorableRenderer
    {
        public Renderer coloredRenderer;

        public ColorableMaterial[] colorableMaterials;
    }
}
