/*
 * Unlocks a platform achievement when an avatar card reports a positive persistent value in one of
 * a chosen set of stats, optionally only in certain game modes. Setup builds an EventListener that
 * copies the configured stat names and modes into hash sets and subscribes it to "ChrProgUpd"
 * events. Each event is filtered by the selected mode, then the card id, then the modified field
 * names, before the value is read and the achievement triggered.
 */
using System.Collections.Generic;
using TalviNix.Inventory;
using UnityEngine;
using TalviNix.Game;

namespace TalviNix
{
	[CreateAssetMenu(fileName = "FirstVictoryWithAvatarCard", menuName = "TalviNix/Config/Achievements/FirstVictoryWithAvatarCard")]
	public class FirstVictoryWithAvatarCard : AchievementBase
	{
        public AvatarCardInfo cardInfo;
        public string[] itemStatNames;
        public GameModeInfo[] modeFilter;
        public override void Setup()
        {
            base.Setup();
            // The listener copies itemStatNames and modeFilter once in its constructor, so later
            // edits to those fields do not reach it; itemStatNames is read without a null check,
            // unlike modeFilter.
            EventListener eventListener = new EventListener(this);
            GameManagers.Events.RegisterCallback("ChrProgUpd", eventListener.OnItemDataModified);
        }
        private class EventListener
        {
            public EventListener(FirstVictoryWithAvatarCard firstVictoryWithAvatarCard)
            {
                _achData = firstVictoryWithAvatarCard;

                for (int i = _achData.itemStatNames.Length - 1; i >= 0; i--)
                    _usedNames.Add(_achData.itemStatNames[i]);

                if (_achData.modeFilter != null)
                    for (int i = _achData.modeFilter.Length - 1; i >= 0; i--)
                        _modeFilter.Add(_achData.modeFilter[i]);
            }

            private bool _CheckStats(string statName)
            {
                // An empty name set means any stat passes, e.g. with no itemStatNames every
                // modified field is checked for a positive value.
                if (_usedNames.Count == 0)
                    return true;

                return _usedNames.Contains(statName);
            }

            private bool _CheckModes(GameModeInfo gameModeInfo)
            {
                // An empty or null modeFilter likewise lets every mode through.
                if (_modeFilter.Count == 0)
                    return true;

                return _modeFilter.Contains(gameModeInfo);
            }

            public void OnItemDataModified(IEventData obj)
            {
                // The mode check runs first, before the event type or item is looked at.
                if (!_CheckModes(GameManagers.ModeManager.GetSelectedModeInfo()))
                    return;

                if (obj is Events.ItemDataUpdateEvent stats)
                {
                    // A null cardInfo matches any item id.
                    if (_achData.cardInfo == null || stats.item.info.id == _achData.cardInfo.id)
                    {
                        if (stats.item is ItemAvatarCard itemAvatarCard)
                        {
                            // Each passing field is handled on its own, so one event can trigger
                            // the achievement several times.
                            for (int i = stats.modifiedFields.Count - 1; i >= 0; i--)
                            {
                                if (_CheckStats(stats.modifiedFields[i]))
                                {
                                    PlatformUsers.User user = null;
                                    // progress starts at 0 and is pre-incremented, so Trigger
                                    // receives 1 with a null user.
                                    uint progress = 0;
                                    //Si cumple las condiciones para cumplir el logro pasa a desbloquearlo si o si
                                    if (itemAvatarCard.GetPersistentValue(stats.modifiedFields[i]) > 0)
                                        GameManagers.Platform.Achievements.Trigger(_achData.achievementNameId, ++progress, user);
                                }
                            }
                        }
                    }
                }
            }

            // Achievement Data
            private FirstVictoryWithAvatarCard _achData;
            private HashSet<string> _usedNames = new HashSet<string>();
            private HashSet<GameModeInfo> _modeFilter = new HashSet<GameModeInfo>();
        }
	}
}
