/*
 * Sets the loading screen image from ProgressionManager.CurrentLocation each time this fade menu
 * activates.
 */
using TalviNix.Progression;
using TalviNix.UI;
using UnityEngine;
using UnityEngine.UI;

namespace TalviNix
{
    public class CampaignLoadingScreenMenu : FadeMenu<CampaignLoadingScreenMenu>
    {
        [Header("Loading Scenes")]
        public Sprite valhallaImage;
        public Sprite blessingImage;
        public Sprite jotumheimImage;

        [Header("References")]
        public Image loadingScreen;

        public override void OnActivate()
        {
                base.OnActivate();

            // The six god destinations share the blessing image, while Jotunheim and Valhalla have
            // their own. A location not listed keeps whatever sprite the image already shows.
            switch (ProgressionManager.CurrentLocation)
            {
                case TravelDestinations.HEL:
                case TravelDestinations.THOR:
                case TravelDestinations.LOKI:
                case TravelDestinations.FREYJA:
                case TravelDestinations.ODIN:
                case TravelDestinations.IDUN:
                    {
                        loadingScreen.sprite = blessingImage;
                        break; 
                    }

                case TravelDestinations.JOTUNHEIM:
                    {
                        loadingScreen.sprite = jotumheimImage;
                        break;  
                    }

                case TravelDestinations.VALHALLA:
                    {
                        loadingScreen.sprite = valhallaImage;
                        break;
                    }
            }
        }
    }
}
