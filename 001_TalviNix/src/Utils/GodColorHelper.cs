using TalviNix.Progression;
using UnityEngine;

namespace TalviNix.Utils
{
    /// <summary>
    /// The colour of each god, and a component that paints the colourable parts of its object in
    /// the colour of godColorProvider whenever that changes.
    /// </summary>
    public class GodColorHelper : MonoBehaviour
    {
        public ItemProvider godColorProvider;

        private ItemProvider _appliedProvider;
        private bool _applied;

        /// <summary>
        /// A god's colour; Other, meaning no god, is white.
        /// </summary>
        public static Color GetGodColor(ItemProvider god)
        {
            switch (god)
            {
                case ItemProvider.Freyja:
                    return new Color(0.93f, 0.42f, 0.62f);
                case ItemProvider.Thor:
                    return new Color(0.25f, 0.55f, 1.0f);
                case ItemProvider.Odin:
                    return new Color(1.0f, 0.78f, 0.25f);
                case ItemProvider.Loki:
                    return new Color(0.35f, 0.85f, 0.35f);
                case ItemProvider.Hel:
                    return new Color(0.6f, 0.35f, 0.9f);
                case ItemProvider.Idun:
                    return new Color(0.75f, 0.95f, 0.45f);
                default:
                    return Color.white;
            }
        }

        private void LateUpdate()
        {
            if (_applied && _appliedProvider == godColorProvider)
            {
                return;
            }

            Color color = GetGodColor(godColorProvider);
            IColorable[] colorables = GetComponentsInChildren<IColorable>();
            for (int i = 0; i < colorables.Length; i++)
            {
                colorables[i].ColorableColor = color;
            }

            _appliedProvider = godColorProvider;
            _applied = true;
        }
    }
}
