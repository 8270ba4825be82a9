/*
 * Tracks per-god access flags and per-god favor for the player, and converts favor to and from a
 * currency. Favor lives in GodProgress entries inside ProgressionManager.PlayerProgressionData,
 * which are created on first lookup, while each god's limits and levels come from its GodFavorData
 * in godsConfig. AddFavor and SetLevel both write through _SetFavor, which clamps to the god's
 * maximum, raises the two callbacks and then saves progression. Awake must run before any access
 * call because it sizes the access array. ActivateContextProvider then narrows or grants access
 * from the components on a given object.
 */
using System;
using UnityEngine;

namespace TalviNix.Progression
{
    public class ProgressionGods : MonoBehaviour
    {
        [Header("Configuration")]
        public GodsFavorConfig godsConfig;
        public BossesConfig bossXpConfig;
        public GodInteractionContext defaultContext;

        public GameObject levelUpItem;
        public float levelUpTime;

        /// <summary>
        /// One flag per ItemProvider value, indexed by the enum's integer value, so any value
        /// passed in must lie between zero and the enum's count minus one.
        /// </summary>
        private bool[] _access;
        /// <summary>
        /// Contexts from the last object passed to ActivateContextProvider; until then it is null
        /// and GetContext returns null.
        /// </summary>
        private GodInteractionContext[] _contextList;

        /// <summary>
        /// Raised by _SetFavor after every favor write, carrying the current level of six named
        /// gods.
        /// </summary>
        public Action<ProgressOutputData> OnProgressionUpdate;
        public Action<ItemProvider> OnGodFavorChanged;

        private void Awake()
        {
            _contextList = null;
            _access = new bool[Enum.GetValues(typeof(ItemProvider)).Length];
            _SetAccessAll(true);
        }

        public void ActivateContextProvider(GameObject contextProvider)
        {
            if (contextProvider == null)
                return;

            // Replaces any earlier list; the contexts are applied in component order, which
            // matters for exclusive access below.
            _contextList = contextProvider.GetComponents<GodInteractionContext>();

            for (int i = 0; i < _contextList.Length; i++)
            {
                GodInteractionContext item = _contextList[i];
                if (item.triggerPlayer != null)
                {
                    if (ProgressionManager.CurrentAvatarType == item.triggerPlayer.avatarType
                        && ProgressionManager.CurrentFaction == item.triggerPlayer.Faction)
                    {
                        // Clearing every flag here also revokes access granted before, including
                        // by earlier contexts in this same list, so only later grants survive.
                        if (item.exclusiveAccess)
                        {
                            SetAccess(ItemProvider.Other, false);
                        }

                        SetAccess(item.godId, true);

                        // forceLevel only ever raises the level, because SetLevel leaves a god
                        // already at or above it unchanged.
                        if (item.forceLevel > 0)
                        {
                            SetLevel(item.godId, item.forceLevel);
                        }
                    }
                }
                else
                {
                    // A context with no trigger player grants access whatever the current avatar
                    // type and faction are.
                    SetAccess(item.godId, true);
                }
            }
        }

        public GodInteractionContext GetContext(ItemProvider god)
        {
            if (_contextList != null
                && _contextList.Length > 0)
            {
                // Returns the first context for that god, or null when none matches.
                return Array.Find(_contextList, (c) => { return c.godId == god; });
            }

            return null;
        }

        public GodInteractionContext GetLevelUpContext(ItemProvider god)
        {
            if (defaultContext != null)
            {
                // The same shared instance is returned on every call with its godId overwritten,
                // so a reference kept from an earlier call now reports the latest god.
                defaultContext.godId = god;
                return defaultContext;
            }

            return null;
        }

        // access to the gods
        public void SetAccess(ItemProvider god, bool access)
        {
            // Other acts as a wildcard that sets every flag, its own included.
            if (god == ItemProvider.Other)
            {
                _SetAccessAll(access);
                return;
            }

            _access[(int)god] = access;
        }

        public bool HasAccess(ItemProvider god)
        {
            return _access[(int)god];
        }

        public bool AddFavor(ItemProvider god, int favor)
        {
            GodFavorData d = GetGodFavorConfig(god);

            if (d == null)
            {
                return false;
            }

            GodProgress godProgress = GetGodProgress((int)god);

            if (d.MaxLevelReached(godProgress))
            {
                return false;
            }

            bool bought = false;
            // If the currency item is not in the database, nothing is bought or reported and the
            // method returns false.
            var currency = GameManagers.Inventory.Database.GetItemInfo(godsConfig.favorCurrencyId);
            if (currency != null)
            {
                // apply favor up to max
                int max = d.GetMaxFavor();
                // Caps the purchase at the room left below the maximum: with max 100, current 90
                // and favor 30, applied is 10 and only those 10 are paid for.
                int applied = Mathf.Min(favor, max - godProgress.favor);

                // buy the favor with the currency
                if (GameManagers.Inventory.GetUserItems().RemoveItems(currency, GetGodFavorCost(god, applied)) != 0)
                {
                    bought = _SetFavor(godProgress, d, godProgress.favor + applied);
                }

                // Sent whether or not the purchase went through, with the favor value as it stands
                // after any write.
                GameManagers.Analytics.SendGodBuyFavor((int)god, godProgress.favor, GetGodFavorCost(god, applied));
            }

            return bought;
        }

        public bool SetLevel(ItemProvider god, int level)
        {
            // Returns true without changing anything when the god is already at or above the
            // requested level, so this never lowers favor.
            if (GetGodFavorLevel((int)god) >= level)
            {
                // already obove this level
                // will not set a lower level
                return true;
            }

            GodFavorData d = GetGodFavorConfig(god);
            if (d == null)
            {
                return false;
            }

            if (level > d.GetMaxLevel())
            {
                return false;
            }

            GodProgress godProgress = GetGodProgress((int)god);

            if (d.MaxLevelReached(godProgress))
            {
                return false;
            }

            // Favor is set to exactly the threshold of the requested level.
            int favorThreshold = d.GetFavorThreshold(level);

            return _SetFavor(godProgress, d, favorThreshold);
        }

        public BossXpConfig GetBossXpConfig(int avatarId)
        {
            return bossXpConfig.GetBossExpConfig(avatarId);
        }

        public GodFavorData GetGodFavorConfig(ItemProvider itemProvider)
        {
            return godsConfig.gods.Find((i) => { return i.itemProvider == itemProvider; });
        }

        /// <summary>
        /// Reading has a side effect: when the player data has no entry for this god, a new
        /// GodProgress is appended and returned, so later lookups find it.
        /// </summary>
        public GodProgress GetGodProgress(int godId)
        {
            if (ProgressionManager.PlayerProgressionData == null)
            {
                return null;
            }

            var idx = ProgressionManager.PlayerProgressionData.godsFavor.FindIndex((g) => { return g.godId == godId; });

            if (idx != -1)
            {
                return ProgressionManager.PlayerProgressionData.godsFavor[idx];
            }
            else
            {
                GodProgress godProgress = new GodProgress();
                godProgress.godId = godId;
                ProgressionManager.PlayerProgressionData.godsFavor.Add(godProgress);

                return godProgress;
            }
        }

        public int GetGodFavor(ItemProvider god, out bool maxLvlReached)
        {
            // maxLvlReached stays false when no player data is loaded or the god has no config.
            maxLvlReached = false;

            if (ProgressionManager.PlayerProgressionData == null)
            {
                return 0;
            }

            GodProgress godProgress = GetGodProgress((int)god);
            GodFavorData godFavorData = GetGodFavorConfig(god);

            if (godFavorData != null)
            {
                maxLvlReached = godFavorData.MaxLevelReached(godProgress);
            }

            return godProgress.favor;
        }

        public int GetGodFavorLevel(int godId)
        {
            if (ProgressionManager.PlayerProgressionData == null)
            {
                return 0;
            }

            GodProgress godProgress = GetGodProgress(godId);

            // Same lookup as GetGodFavorConfig, keyed by casting the id back to ItemProvider; a
            // god with no config reports level 0.
            GodFavorData godFavorData = godsConfig.gods.Find((i) => { return i.itemProvider == (ItemProvider)godId; });

            if (godFavorData != null)
            {
                return godFavorData.FindCurrentLevel(godProgress.favor);
            }

            return 0;
        }

        /// <summary>
        /// Both conversions round down: with unitsPerFavor 3, four favor cost 12 units, and 10
        /// units buy 3 favor.
        /// </summary>
        public int GetGodFavorCost(ItemProvider godId, int favor) { return Mathf.FloorToInt(godsConfig.unitsPerFavor * favor); }
        public int GetGodFavorForCurrency(int currencyAmount) { return Mathf.FloorToInt(currencyAmount / godsConfig.unitsPerFavor); }

        public void ValidateProgressionData()
        {
            // Uses UnityEngine.Object's boolean conversion, so a missing or destroyed data object
            // skips validation.
            if (ProgressionManager.PlayerProgressionData)
            {
                var favorDatas = ProgressionManager.PlayerProgressionData.godsFavor;

                for (int i = 0; i < favorDatas.Count; i++)
                {
                    GodFavorData favorData = GetGodFavorConfig((ItemProvider)favorDatas[i].godId);
                    if (favorData != null)
                    {
                        int max = favorData.GetMaxFavor();
                        // Only values above the maximum are clamped; entries for gods without a
                        // config are left untouched.
                        if (favorDatas[i].favor >= max)
                        {
                            favorDatas[i].favor = max;
                        }
                    }
                }
            }
        }

        private void _SetAccessAll(bool value)
        {
            for (int i = 0; i < _access.Length; i++)
            {
                _access[i] = value;
            }
        }

        private bool _SetFavor(GodProgress godProgress, GodFavorData config, int favor)
        {
            int max = config.GetMaxFavor();
            // Stores the lower of the requested favor and the god's maximum, so callers may pass
            // values past the cap.
            godProgress.favor = Mathf.Min(max, favor);

            //check if god was unlocked
            if (OnProgressionUpdate != null)
            {
                ProgressOutputData outputData = new ProgressOutputData();
                // Each of these lookups goes through GetGodProgress, so these calls can append
                // entries for any of the six gods not yet in the player data.
                outputData.frejaValue = GetGodFavorLevel((int)ItemProvider.Freyja);
                outputData.helValue = GetGodFavorLevel((int)ItemProvider.Hel);
                outputData.idunValue = GetGodFavorLevel((int)ItemProvider.Idun);
                outputData.lokiValue = GetGodFavorLevel((int)ItemProvider.Loki);
                outputData.odinValue = GetGodFavorLevel((int)ItemProvider.Odin);
                outputData.thorValue = GetGodFavorLevel((int)ItemProvider.Thor);

                OnProgressionUpdate(outputData);
            }

            if (OnGodFavorChanged != null)
            {
                OnGodFavorChanged((ItemProvider)godProgress.godId);
            }

            // Saving comes after both callbacks, so anything they change in progression data is
            // included in this save.
            PlatformManager.Instance.Storage.SaveProgression();

            // Always returns true; a false result can come only from the callers' own earlier
            // checks.
            return true;
        }
    }
}
