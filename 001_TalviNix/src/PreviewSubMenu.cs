/*
 * Base for submenus that open either as a preview or fully, switching masks and the back button to
 * match. Show(bool) picks Preview or Open, and Hide calls Close. OnPreview and OnActivate set
 * opposite visibility on the preview mask, active mask and back button, skipping any that are
 * unassigned.
 */
using TalviNix.UI;

using UnityEngine;
using UnityEngine.UI;

namespace TalviNix
{
    public abstract class PreviewSubMenu<T> : Menu<T> where T : PreviewSubMenu<T>
    {
        public Image previewMask;
        public Image activeMask;
        public Button backButton;

        public static void Show(bool preview) {
            if(preview) {
                Preview();
            }
            else {
                Open();
            }
        }

        /// <summary>
        /// Static, so callers close the submenu through the type without holding an instance.
        /// </summary>
        public static void Hide() {
            Close();
        }

        public override void OnPreview()
        {
            base.OnPreview();

            if (previewMask)
            {
                previewMask.gameObject.SetActive(true);
            }

            if (activeMask)
            {
                activeMask.gameObject.SetActive(false);
            }

            if(backButton) {
                backButton.gameObject.SetActive(false);
            }
        }

        public override void OnActivate()
        {
            base.OnActivate();

            if (previewMask)
            {
                previewMask.gameObject.SetActive(false);
            }

            if (activeMask)
            {
                activeMask.gameObject.SetActive(true);
            }

            if(backButton) {
                backButton.gameObject.SetActive(true);
            }
        }
    }
}
