/*
 * In-game panel for the streamer HUD, reachable through the static Instance while it exists so
 * gadgets can place widgets under widgetContainer. At Start it shows the selected gadget's
 * description and icon from streamerManager, so the manager must already be assigned. LaunchGadget
 * passes the request on to the manager.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TalviNix
{
    public class StreamerHostPanel : MonoBehaviour
    {
        public static StreamerHostPanel Instance;

        public LocalizedText selectedGadgetDescription;
        public Image selectedGadgetIcon;
        public Image webcamFeedImage;
        public RectTransform widgetContainer;
        [HideInInspector]
        public TwitchManager streamerManager;

        void Awake()
        {
            Instance = this;
        }

        void OnDestroy()
        {
            Instance = null;
        }

        void Start()
        {
            if (selectedGadgetDescription)
            {
                // SelectedGadgetParams is null when no gadget is selected.
                selectedGadgetDescription.SetLocalizedId(streamerManager.SelectedGadgetParams.description);
            }

            if (selectedGadgetIcon)
            {
                selectedGadgetIcon.sprite = streamerManager.SelectedGadgetParams.icon;
            }
        }

        public void LaunchGadget()
        {
            streamerManager.ActivateGadget();
        }
    }
}
