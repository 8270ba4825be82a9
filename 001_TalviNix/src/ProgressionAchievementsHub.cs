/*
 * Routes progression events to the achievements that care about them. Start runs the base setup,
 * groups achievements by the event each reports from GetEvent, then subscribes to
 * ProgressionManager's item-unlock and customization events, which OnDestroy removes. Each handler
 * looks up its event's list and casts each entry to the matching subclass before calling its
 * check.
 */
using System.Collections.Generic;
using TalviNix.Progression;
using UnityEngine;

namespace TalviNix
{
	public class ProgressionAchievementsHub : AchievementsHub
	{
        public enum Event
        {
            ItemUnlock,
            XPGain,
            Customization,
            CharacterData
        }

        /// <summary>
        /// Built in Start; an event with no achievements has no key, and handlers then do nothing.
        /// </summary>
        private Dictionary<Event, List<ProgressionAchievement>> _achievementsMap;

        private void Start()
        {
            _SetupAchievements();

            _achievementsMap = new Dictionary<Event, List<ProgressionAchievement>>();

            for (var i = 0; i < achievements.Length; i++)
            {
                // Every achievement must derive from ProgressionAchievement; otherwise achv is
                // null and GetEvent throws.
                var achv = achievements[i] as ProgressionAchievement;

                List<ProgressionAchievement> list = null;

                // Lists are created on first use per event, e.g. two item achievements and one
                // look achievement give ItemUnlock with 2 entries and Customization with 1.
                if (!_achievementsMap.TryGetValue(achv.GetEvent(), out list))
                {
                    list = new List<ProgressionAchievement>();
                    _achievementsMap.Add(achv.GetEvent(), list);
                }

                list.Add(achv);
            }

            // Subscribing only after the map is filled means these handlers always find it built.
            ProgressionManager.OnItemUnlocked += _OnProgressionItemUnlocked;
            ProgressionManager.OnCustomizationUpdate += _OnCustomizationChanged;
        }

        void OnDestroy()
        {
            ProgressionManager.OnItemUnlocked -= _OnProgressionItemUnlocked;
            ProgressionManager.OnCustomizationUpdate -= _OnCustomizationChanged;
        }

        private void _OnProgressionItemUnlocked(PlayerFaction faction, int avatarType, CustomizationElement item)
        {
            List<ProgressionAchievement> list = null;
            if (_achievementsMap.TryGetValue(Event.ItemUnlock, out list))
            {
                // The cast assumes every achievement filed under ItemUnlock is a
                // ProgressionAchievement_Items; any other type reporting that event would throw
                // InvalidCastException.
                for(var i = 0; i < list.Count; i++)
                {
                    ((ProgressionAchievement_Items)list[i]).CheckTriggerCondition(faction, avatarType, item);
                }
            }
        }

        private void _OnCustomizationChanged(PlayerFaction faction, int avatarType, List<int> items)
        {
            List<ProgressionAchievement> list = null;
            if (_achievementsMap.TryGetValue(Event.Customization, out list))
            {
                // Same rule as above: entries under Customization must be
                // ProgressionAchievement_Look.
                for (var i = 0; i < list.Count; i++)
                {
                    ((ProgressionAchievement_Look)list[i]).CheckTriggerCondition(faction, avatarType, items);
                }
            }
        }

        private void _OnProgressionChanged(ProgressOutputData progress)
        {
            List<ProgressionAchievement> list = null;
            // Entries under XPGain must be ProgressionAchievement_Progress for this cast to
            // succeed.
            if (_achievementsMap.TryGetValue(Event.XPGain, out list))
            {
                for (var i = 0; i < list.Count; i++)
                {
                    ((ProgressionAchievement_Progress)list[i]).CheckTriggerCondition(progress);
                }
            }
        }
    }
}
