/*
 * Keeps one extra HUD icon for each level-up condition of the player this HUD belongs to.
 * Initialize creates the condition-to-icon map, seeds it with the preconfigured scene icons and
 * subscribes to "LvlUp", and RegisterAvatarState sets which player counts. Each visible level-up
 * of that player either refreshes the existing icon for its condition or clones the prefab and
 * stores it, so a condition never gets two icons.
 */
using System.Collections.Generic;
using UnityEngine;
using TalviNix.LevelUp;

namespace TalviNix.UI
{
    public class WidgetLevelUpHUD : HUDWidget
    {
        [System.Serializable]
        public struct PreconfiguredIcon
        {
            public int conditionIdx;
            public HudExtraIcon extraIcon;
        }

        public HudExtraIcon         extraIconPrefab;
        public RectTransform        extraIconsParent;
        /// <summary>
        /// When set, icons are drawn white instead of in the level-up color.
        /// </summary>
        public bool                 useWhiteForIconColor;

        [Space]
        public PreconfiguredIcon[]  preconfiguredIcons;

        private Dictionary<int, HudExtraIcon>   _extraIcons;
        private IGameRoomPlayer _player;

        protected override void Awake()
        {
            base.Awake();

            extraIconPrefab.gameObject.SetActive(false);
        }

        public override void Initialize()
        {
            base.Initialize();

            _extraIcons = new Dictionary<int, HudExtraIcon>();

            GameManagers.Events.RegisterCallback("LvlUp", _OnPlayerLevelUp);

            // Dictionary.Add throws if two preconfigured icons share a condition index.
            foreach (var preIcon in preconfiguredIcons)
                _extraIcons.Add(preIcon.conditionIdx, preIcon.extraIcon);
        }

        public override void Shutdown()
        {
            if (GameManagers.Events != null)
                GameManagers.Events.UnregisterCallback("LvlUp", _OnPlayerLevelUp);
            
            base.Shutdown();
        }

        public override void RegisterAvatarState(AvatarState state)
        {
            base.RegisterAvatarState(state);

            if (state == null)
                return;

            // Until this runs, _player is unset, and events naming a real player are ignored.
            _player = state.player.character.RoomPlayer;
        }

        private void _OnPlayerLevelUp(IEventData data)
        {
            var abilityData = data as Events.LevelUpEventData;

            if (abilityData == null)
                return;

            var levelUpData = GameManagers.LevelUp.GetLevelUpData(abilityData.levelUpConditionId);
            if (!levelUpData.visible || abilityData.player != _player)
                return;

            HudExtraIcon feedEntry;
            // If we already have an entry, we just change the icon.
            if (_extraIcons.TryGetValue(abilityData.levelUpConditionId, out feedEntry))
            {
                // Preconfigured icons may start hidden, so the entry is shown again on every
                // update.
                feedEntry.Setup(levelUpData.levelUpIcon, useWhiteForIconColor ? Color.white : levelUpData.levelUpColor, 
                                abilityData.levelUpConditionId, abilityData.levelUpConditionLevel);
                feedEntry.gameObject.SetActive(true);
            }
            else
            {
                // The prefab is hidden in Awake, so the clone must be activated before use.
                feedEntry = Instantiate(extraIconPrefab, extraIconsParent);
                feedEntry.gameObject.SetActive(true);
                feedEntry.Setup(levelUpData.levelUpIcon, useWhiteForIconColor ? Color.white : levelUpData.levelUpColor, 
                                abilityData.levelUpConditionId, abilityData.levelUpConditionLevel);
                _extraIcons.Add(abilityData.levelUpConditionId, feedEntry);
            }
        }
    }
}
