using UnityEngine;

namespace TalviNix.Utils
{
    /// <summary>
    /// Tints a player's model: on each listed renderer, the materials whose name contains a
    /// ColorableMaterial's name get the colour in each of its colour fields.
    /// </summary>
    public class PlayerColorMaterialHelper : MonoBehaviour, IColorable
    {
        public ColorableRenderer[] colorableRenderers;

        private Color _color = Color.white;

        public Color ColorableColor
        {
            get { return _color; }
            set { ColorSetup(value); }
        }

        public void ColorSetup(Color color)
        {
            _color = color;
            if (colorableRenderers == null)
            {
                return;
            }

            for (int r = 0; r < colorableRenderers.Length; r++)
            {
                ColorableRenderer colorable = colorableRenderers[r];
                if (colorable.coloredRenderer == null || colorable.colorableMaterials == null)
                {
                    continue;
                }

                // The renderer's own copies of its materials, so other users of them keep their
                // colour.
                Material[] materials = colorable.coloredRenderer.materials;
                for (int m = 0; m < materials.Length; m++)
                {
                    for (int c = 0; c < colorable.colorableMaterials.Length; c++)
                    {
                        ColorableMaterial colorableMaterial = colorable.colorableMaterials[c];
                        if (string.IsNullOrEmpty(colorableMaterial.materialNameToBeColored)
                            || !materials[m].name.Contains(colorableMaterial.materialNameToBeColored)
                            || colorableMaterial.materialColorFields == null)
                        {
                            continue;
                        }

                        for (int f = 0; f < colorableMaterial.materialColorFields.Length; f++)
                        {
                            materials[m].SetColor(colorableMaterial.materialColorFields[f], color);
                        }
                    }
                }
            }
        }
    }
}
