/*
 * Adds a feed row when the local human player levels up. Initialize subscribes to "LvlUp" and
 * Shutdown unsubscribes. Each event passing the filters below becomes a cloned KillFeedEntry. Its
 * first name slot shows the level-up name in brackets and in its color, with the icon tinted the
 * same, then the player's name and color, with the level as the extra number. Handled events are
 * kept in a set.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TalviNix.UI
{
    public class WidgetLevelUpFeed : HUDWidget
    {
        [Header("References")]
        public KillFeedEntry        entryPrefab;
        public RectTransform        feedParent;

        private HashSet<Events.LevelUpEventData> _oldMessageFeed = new HashSet<Events.LevelUpEventData>();

        void Start()
        {
            // The prefab lives in the scene as a template, so it is hidden here and each clone is
            // activated after Instantiate.
            entryPrefab.gameObject.SetActive(false);
        }

        public override void Initialize()
        {
            base.Initialize();

            GameManagers.Events.RegisterCallback("LvlUp", _OnPlayerLevelUp);
        }

        public override void Shutdown()
        {
            if (GameManagers.Events != null)
                GameManagers.Events.UnregisterCallback("LvlUp", _OnPlayerLevelUp);
            
            base.Shutdown();
        }

        private void _OnPlayerLevelUp(IEventData data)
        {
            var abilityData = data as Events.LevelUpEventData;

            if (abilityData == null)
                return;

            // Resynced level-ups are not announced again.
            if (abilityData.resyncEvent)
                return;

            // Only human players on this machine get a feed row; level-up types marked invisible
            // are skipped as well.
            if (!abilityData.player.IsHuman() || !GameManagers.Room.IsLocal(abilityData.player))
                return;

            var levelUpData = GameManagers.LevelUp.GetLevelUpData(abilityData.levelUpConditionId);
            if (!levelUpData.visible)
                return;

            if (abilityData.player == null)
                return;

            var playerName = string.Empty;
            playerName = abilityData.player.Description.name;
            var pColor = abilityData.player.Description.color;

            // Without a typed name, the character's boss or hero name id is localized instead. If
            // no character is found, the name stays empty.
            if (string.IsNullOrEmpty(playerName))
            {
                var playerChar = GameManagers.Characters.GetPlayerCharacter(abilityData.player);

                if (playerChar != null)
                {
                    switch (abilityData.player.Faction)
                    {
                        case PlayerFaction.BOSS:
                            var bossData = playerChar.Parameters as BossParameters;
                            playerName = LocalizationManager.Instance.TryGetLocalizedText(bossData.nameTextId);
                            break;
                        case PlayerFaction.HERO:
                            var heroData = playerChar.Parameters as HeroParameters;
                            playerName = LocalizationManager.Instance.TryGetLocalizedText(heroData.heroName);
                            break;
                    }
                }
            }

            var feedEntry = Instantiate(entryPrefab, feedParent);
            feedEntry.gameObject.SetActive(true);

            // For a level-up localized as Speed at level 2, the row reads "[Speed]", the icon, the
            // player name and 2. A level of 0 leaves the number label untouched.
            feedEntry.Setup(
                string.Format("[{0}]", LocalizationManager.Instance.TryGetLocalizedText(levelUpData.levelUpName)),
                levelUpData.levelUpColor, levelUpData.levelUpIcon,
                levelUpData.levelUpColor, playerName, pColor, abilityData.levelUpConditionLevel

                );

            _oldMessageFeed.Add(abilityData);
        }
    }
}
