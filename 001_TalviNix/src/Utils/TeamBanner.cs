/*
 * Gives a banner renderer the material listed for a team id, optionally from Awake, and hides the
 * whole object when no entry matches.
 */
using UnityEngine;

namespace TalviNix.Utils
{
    public class TeamBanner : MonoBehaviour
    {
        [System.Serializable]
        public struct TeamBannerColors
        {
            public int teamId;
            public Material teamMaterial;
        }

        public Renderer flagRenderer;

        public TeamBannerColors[] teamBannerColors;

        /// <summary>
        /// When set, Awake applies autoActivateTeamId without any outside call.
        /// </summary>
        public bool autoActivate;
        public int autoActivateTeamId;

        private void Awake()
        {
            if (autoActivate)
            {
                SetTeamColors(autoActivateTeamId);
            }
        }

        public void SetTeamColors(int teamId)
        {
            // Scans from the end, so with duplicate team ids the last entry wins.
            for (int i = teamBannerColors.Length - 1; i >= 0; i--)
            {
                if (teamBannerColors[i].teamId == teamId)
                {
                    flagRenderer.material = teamBannerColors[i].teamMaterial;
                    return;
                }
            }
            //hide banner if there is not team match
            gameObject.SetActive(false);
        }
    }
}
