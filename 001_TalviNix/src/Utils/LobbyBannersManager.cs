/*
 * Colors each lobby team banner when the current match mode reports team scores. It uses versusId
 * when that mode shows team banners and ffaId otherwise; for other modes the banners are left
 * unchanged.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TalviNix.Utils
{
    public class LobbyBannersManager : MonoBehaviour
    {
        [Serializable]
        public struct TeamBannerHolder
        {
            public TeamBanner banner;
            public int        ffaId;
            public int        versusId;
        }

        public List<TeamBannerHolder> teamBanners;

        private void Awake()
        {
            if (GameManagers.Match.Mode is IMatchWithTeamScore rule)
            {
                for (var i = teamBanners.Count - 1; i >= 0; --i)
                {
                    teamBanners[i].banner.SetTeamColors(rule.ShowTeamBanners ? teamBanners[i].versusId : teamBanners[i].ffaId);
                }
            }
        }
    }
}
