/*
 * Holds one color and applies it to the IColorable components gathered from the colorables
 * objects, while being an IColorable itself, so a cluster can sit in another cluster's list.
 * Recache builds the working list, and ColorSetup pushes the stored color to every entry. Setting
 * ColorableColor both stores the color and pushes it.
 */
using System.Collections.Generic;

using UnityEngine;

namespace TalviNix.Utils
{
    public class ColorableCluster : MonoBehaviour, IColorable
    {
        [Header("Colorable Cached References")] public List<GameObject> colorables;

        [SerializeField, ColorUsage(true, true)]
        private Color clorableColor;

        public bool autoSetupOnStart;

        List<IColorable> _colrbs;

        public Color ColorableColor
        {
            get
            {
                return clorableColor;
            }
            set
            {
                ColorSetup(value);
            }
        }

        void Awake()
        {
            Recache();

            // When the flag is set, the stored color is applied in Awake, right after the list is
            // built.
            if (autoSetupOnStart)
            {
                ColorSetup();
            }
        }

        public void AddColorable(IColorable colorable)
        {
            // A null colorable is ignored, and any other gets the current color at once. A later
            // Recache rebuilds the list from colorables alone, which drops entries added here.
            if (colorable != null)
            {
                colorable.ColorableColor = clorableColor;
                _colrbs.Add(colorable);
            }
        }

        public void Recache()
        {
            _colrbs = new List<IColorable>();

            for (int i = 0; i < colorables.Count; ++i)
            {
                // Objects without an IColorable component are skipped.
                IColorable colorable = colorables[i].GetComponent<IColorable>();
                if (colorable != null)
                {
                    _colrbs.Add(colorable);
                }
            }
        }

        public void ColorSetup(Color color)
        {
            clorableColor = color;
            ColorSetup();
        }
        public void ColorSetup()
        {
            for (int i = 0; i < _colrbs.Count; ++i)
            {
                _colrbs[i].ColorableColor = clorableColor;
            }
        }
    }
}
