/*
 * Mirrors Steam achievement state into the base achievement tables and sends unlocks back to
 * Steam. Initialize succeeds only when SteamManager reports Steam is ready. It then records the
 * game ID and registers three Steam callbacks, which run from SteamAPI.RunCallbacks in
 * SteamManager's Update. Update first requests the current stats, then waits until
 * OnUserStatsReceived marks them valid before it calls StoreStats. Trigger and ResetAchievements
 * change only Steam's local values and raise _bStoreStats, so the upload happens on a later frame.
 */
using UnityEngine;

//
// Steam achievements script that behaves almost like standalone usage
//
namespace TalviNix
{
    [DisallowMultipleComponent]
    public class SteamAchievements : PlatformAchievements
    {
        // Our GameID
        private Steamworks.CGameID _GameID;

        // Did we get the stats from Steam?
        private bool _bRequestedStats;
        /// <summary>
        /// Set only by a successful stats reply for this game; until then Update returns before it
        /// stores anything.
        /// </summary>
        private bool _bStatsValid;

        // Should we store stats this frame?
        private bool _bStoreStats;

        // Steam data
        protected Steamworks.Callback<Steamworks.UserStatsReceived_t> _UserStatsReceived;
        protected Steamworks.Callback<Steamworks.UserStatsStored_t> _UserStatsStored;
        protected Steamworks.Callback<Steamworks.UserAchievementStored_t> _UserAchievementStored;
        #region Init
        public override bool Initialize()
        {
            base.Initialize();
            // Reading Initialized creates a SteamManager object if none exists yet; on false no
            // callbacks are registered and this method requests nothing.
            if (!SteamManager.Initialized)
            {
                Debug.Log("[STEAM] Not logged into Steam: using offline achievements (per game session).");
				return false;
            }

            string user = Steamworks.SteamFriends.GetPersonaName();
            Debug.Log("[STEAM] Steam achievements system started for player " + user);
            // Kept so that each callback can discard results whose game ID belongs to another
            // game.
            _GameID = new Steamworks.CGameID(Steamworks.SteamUtils.GetAppID());



            // These handlers fire only while SteamManager's Update keeps running Steam callbacks.
            _UserStatsReceived = Steamworks.Callback<Steamworks.UserStatsReceived_t>.Create(OnUserStatsReceived);
            _UserStatsStored = Steamworks.Callback<Steamworks.UserStatsStored_t>.Create(OnUserStatsStored);
            _UserAchievementStored = Steamworks.Callback<Steamworks.UserAchievementStored_t>.Create(OnAchievementStored);

            // Clearing both flags makes the next Update send a fresh stats request and hold back
            // storing until the reply arrives.
            _bRequestedStats = false;
            _bStatsValid = false;
   
            return true;
        }

        #endregion

        public override void ResetAchievements()
        {
            // Every entry of every table is marked locked here; Steam's own copy is cleared
            // separately below.
            for (int i = tables.Length - 1; i >= 0; i--)
            {
                for (int c = 0, max = tables[i].achievements.Count; c < max; c++)
                {
                    tables[i].achievements[c].unlocked = false;
                }
            }

            // Passing true also clears achievements along with stats; the flag below lets Update
            // upload the reset once stats are valid.
            Steamworks.SteamUserStats.ResetAllStats(true);
            _bStoreStats = true;
        }

        public override bool Trigger(string achievementNameId, uint percentage, PlatformUsers.User user=null)
        {
            // The percentage is only logged; it does not change what gets unlocked.
            Debug.Log("[STEAM] Triggering Achievement : " + achievementNameId + ", " + percentage + "%");

            if (tables.Length > 0)
            {

                Achievement pAchievement = GetAchievement(achievementNameId);
                // Unknown names and entries already unlocked return false without contacting
                // Steam.
                if (pAchievement != null && !pAchievement.unlocked)
                {

                    return _UnlockAchievement(pAchievement);

                }
            }

            return false;
        }

        // unlock this achievement
        private bool _UnlockAchievement(Achievement achievement)
        {
            bool ret = true;
            // decline the unlock if we are not initialized.
            if (!SteamManager.Initialized)
            {
                Debug.Log("Cannot unlock unchievement: not logged in the Steam!");
                // Returning here leaves _bStoreStats untouched, so nothing is queued for upload.
                return false;
            }

            // A stat-driven achievement bumps a counter named after it with an "_s" suffix: for
            // nameId "win", a stored "win_s" of 4 is written back as 5.
            if (achievement.usesStats)
            {
                int value = 0;
                Steamworks.SteamUserStats.GetStat(string.Format("{0}_s", achievement.nameId), out value);
                ret = Steamworks.SteamUserStats.SetStat(string.Format("{0}_s", achievement.nameId), value + 1);
            }
            else
            {
                // Mark it down
                ret = Steamworks.SteamUserStats.SetAchievement(achievement.nameId);
            }

            // Store stats end of frame
            _bStoreStats = true;

            // ret reflects only the local set call, and the store flag is raised either way. The
            // entry's unlocked field is not changed here; it is refreshed when stats are next
            // received.
            return ret;
        }

        private void Update()
        {
            // No request or upload happens while Steam is unavailable.
            if (!SteamManager.Initialized)
                return;

            // Get info from Steam
            if (!_bRequestedStats)
            {
                // Are we ready yet?
                if (!SteamManager.Initialized)
                {
                    _bRequestedStats = true;
                    return;
                }

                // A false return leaves the flag clear, so the request is sent again next frame.
                _bRequestedStats = Steamworks.SteamUserStats.RequestCurrentStats();


            }

            if (!_bStatsValid)
                return;


            // Store stats in the Steam database
            if (_bStoreStats)
            {
                // already set any achievements in UnlockAchievement
                bool bSuccess = Steamworks.SteamUserStats.StoreStats();
                // On failure the flag stays set, and StoreStats is retried every frame until it
                // succeeds.
                _bStoreStats = !bSuccess;
            }
        }

        //-----------------------------------------------------------------------------
        // Purpose: We have stats data from Steam. It is authoritative, so update
        //			our data with those results now.
        //-----------------------------------------------------------------------------
        private void OnUserStatsReceived(Steamworks.UserStatsReceived_t pCallback)
        {
            // Also called directly from OnUserStatsStored after a rejected store, to re-read
            // Steam's values.
            if (!SteamManager.Initialized || tables.Length == 0)
                return;

            // we may get callbacks for other games' stats arriving, ignore them
            if ((ulong)_GameID == pCallback.m_nGameID)
            {
                if (Steamworks.EResult.k_EResultOK == pCallback.m_eResult)
                {
                    Debug.Log("[STEAM] Received stats and achievements from Steam\n");
                    // Only an OK reply for this game lets Update start storing.
                    _bStatsValid = true;

                    // load achievements
                    for (int ampt = tables.Length - 1; ampt >= 0; ampt--)
                    {
                        for (int i = 0, max = tables[ampt].achievements.Count; i < max; ++i)
                        {
							Achievement ach = tables[ampt].achievements[i];
                            // Steam's unlocked state overwrites the local flag; on success the
                            // display name and description also come from Steam.
                            bool ret = Steamworks.SteamUserStats.GetAchievement(ach.nameId, out ach.unlocked);
                            if (ret)
                            {
                                ach.name = Steamworks.SteamUserStats.GetAchievementDisplayAttribute(ach.nameId, "name");
                                ach.description = Steamworks.SteamUserStats.GetAchievementDisplayAttribute(ach.nameId, "desc");
                            }
                            else
                            {
                                // A failed lookup is only logged, and the entry's name and
                                // description stay as they were.
                                Debug.LogWarning("[STEAM] SteamUserStats.GetAchievement failed" +
                                    " for Achievement " + ach.nameId + "\nIs it registered in the Steam Partner site?");
                            }
                        }
                    }
                }
                else
                {
                    // _bRequestedStats is already true, so no new request is sent; stats stay
                    // invalid unless another reply arrives.
                    Debug.Log("[STEAM] RequestStats - failed, " + pCallback.m_eResult);
                }
            }
        }

        //-----------------------------------------------------------------------------
        // Purpose: Our stats data was stored!
        //-----------------------------------------------------------------------------
        private void OnUserStatsStored(Steamworks.UserStatsStored_t pCallback)
        {
            // we may get callbacks for other games' stats arriving, ignore them
            if ((ulong)_GameID == pCallback.m_nGameID)
            {
                if (Steamworks.EResult.k_EResultOK == pCallback.m_eResult)
                {
                    Debug.Log("[STEAM] StoreStats - success");
                }
                else if (Steamworks.EResult.k_EResultInvalidParam == pCallback.m_eResult)
                {
                    Debug.Log("[STEAM] StoreStats - some failed to validate");
                    // One or more stats we set broke a constraint. They've been reverted,
                    // and we should re-iterate the values now to keep in sync.
                    Steamworks.UserStatsReceived_t callback = new Steamworks.UserStatsReceived_t();
                    // Steam reverted the values that failed validation. A made-up OK reply
                    // carrying this game's ID is passed to OnUserStatsReceived, which reloads
                    // every achievement from Steam.
                    callback.m_eResult = Steamworks.EResult.k_EResultOK;
                    callback.m_nGameID = (ulong)_GameID;
                    OnUserStatsReceived(callback);
                }
                else
                {
                    // Only logged; _bStoreStats was cleared when StoreStats returned true, so no
                    // retry follows.
                    Debug.Log("[STEAM] StoreStats - failed, " + pCallback.m_eResult);
                }
            }
        }

        //-----------------------------------------------------------------------------
        // Purpose: An achievement was stored
        //-----------------------------------------------------------------------------
        private void OnAchievementStored(Steamworks.UserAchievementStored_t pCallback)
        {
            // we may get callbacks for other games' stats arriving, ignore them
            if ((ulong)_GameID == pCallback.m_nGameID)
            {
                // A maximum progress of zero marks a full unlock; otherwise the current and
                // maximum values are logged, e.g. (3,10) for three of ten.
                if (0 == pCallback.m_nMaxProgress)
                {
                    Debug.Log("[STEAM] Achievement '" + pCallback.m_rgchAchievementName + "' unlocked!");
                }
                else
                {
                    Debug.Log("[STEAM] Achievement '" + pCallback.m_rgchAchievementName + "' progress callback, (" + pCallback.m_nCurProgress + "," + pCallback.m_nMaxProgress + ")");
                }
            }
        }
    }
}
