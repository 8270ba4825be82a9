/*
 * Tracks which campaign the player is on among the campaign items in the user's inventory. Once
 * inventory loads, it grants one of each configured campaign item and rebuilds the campaign list
 * sorted by progression order. It then picks the current campaign from the saved campaign id,
 * falling back to the earliest one. Play, replay, skip and chapter access all act on the current
 * campaign and do nothing while none is selected.
 */
using TalviNix.Inventory;
using System.Collections.Generic;
using UnityEngine;

namespace TalviNix.Progression
{
    public class ProgressionCampaign : MonoBehaviour
    {

        #region Unity Callbacks

        private void Awake()
        {
            // Nothing is resolved until this event fires, so Current is null and CurrentChapter is
            // -1 before inventory loads.
            GameManagers.Platform.Storage.OnInventoryLoaded += _OnInventoryLoaded;
        }

        #endregion

        #region Properties

        public int CurrentChapter
        {
            get
            {
                return _currentCampaignIdx != -1 ? _campaigns[_currentCampaignIdx].CurrentChapter : -1;
            }
            set
            {
                if (_currentCampaignIdx != -1)
                {
                    _campaigns[_currentCampaignIdx].CurrentChapter = value;
                }
            }
        }

        public ItemCampaign Current
        {
            get
            {
                return _currentCampaignIdx != -1 ? _campaigns[_currentCampaignIdx] : null;
            }
        }

        #endregion

        #region Public Methods

        public void PlayCurrent()
        {
            if (_currentCampaignIdx != -1)
            {
                _campaigns[_currentCampaignIdx].Play();
            }
        }

        public void ReplayCurrent()
        {
            if (_currentCampaignIdx != -1)
            {
                // Reset runs before Play, and the replay is then reported to analytics by campaign
                // name.
                _campaigns[_currentCampaignIdx].Reset();
                _campaigns[_currentCampaignIdx].Play();
                GameManagers.Analytics.SendCampaignReplay(_campaigns[_currentCampaignIdx].info.name);
            }
        }

        public void SkipCurrent()
        {
            if (_currentCampaignIdx != -1)
            {
                // Analytics is sent first so it records the chapter reached before CurrentChapter
                // is set to -1.
                GameManagers.Analytics.SendCampaignSkip(_campaigns[_currentCampaignIdx].info.name, _campaigns[_currentCampaignIdx].CurrentChapter);
                _campaigns[_currentCampaignIdx].CurrentChapter = -1;
            }
        }

        #endregion

        #region Private Methods

        private void _ActivateCampaign(int startProgressionOrder)
        {
            // Picks the first campaign in sorted order whose progressionOrder is at least the
            // given value; with -1 and orders 0, 1 and 2, that is the order-0 campaign. The choice
            // is stored through ProgressionManager and the campaign is reset.
            _currentCampaignIdx = _campaigns.FindIndex(c => (c.info as CampaignInfo).progressionOrder >= startProgressionOrder);

            if (_currentCampaignIdx != -1)
            {
                ProgressionManager.SelectCampaign(_campaigns[_currentCampaignIdx].info.id);
                _campaigns[_currentCampaignIdx].Reset();
            }
        }

        private void _SetActiveCampaign()
        {
            var info = GameManagers.Inventory.Database.GetItemInfo<CampaignInfo>(ProgressionManager.PlayerProgressionData.campaignId);
            if (info == null)
            {
                // When the saved campaign id resolves to no item, the earliest campaign is
                // activated. A saved campaign is matched by its info, giving -1 if it is not in
                // the list.
                _ActivateCampaign(-1);
            }
            else
            {
                _currentCampaignIdx = _campaigns.FindIndex(c => c.info == info);
            }
        }

        private void _OnInventoryLoaded()
        {
            if (campaignIds != null)
            {
                for (var i = 0; i < campaignIds.Length; i++)
                {
                    var item = GameManagers.Inventory.Database.GetItemInfo(campaignIds[i]);
                    GameManagers.Inventory.GetUserItems().AddItems(item, 1);
                }
            }
            _UpdateCampaigns();
            _SetActiveCampaign();
        }

        private void _UpdateCampaigns()
        {
            List<ItemCampaign> campaigns = GameManagers.Inventory.GetUserItems().GetItems<ItemCampaign>();

            // The list is replaced only when the item count changes, so an equal count keeps the
            // existing list and order.
            if (_campaigns.Count != campaigns.Count)
            {
                _campaigns = campaigns;
                _campaigns.Sort((c1, c2) => (c1.info as CampaignInfo).progressionOrder.CompareTo((c2.info as CampaignInfo).progressionOrder));
            }
        }

        #endregion

        #region Attributes

        public int[] campaignIds;

        private List<ItemCampaign> _campaigns = new List<ItemCampaign>();

        /// <summary>
        /// A value of -1 means no current campaign.
        /// </summary>
        private int _currentCampaignIdx = -1;

        #endregion

    }
}
