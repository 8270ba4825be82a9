/*
 * Shows a feed row for every player death announced on "PlayerDeath". Initialize builds a lookup
 * from damage type to icon and tint and subscribes, and Shutdown unsubscribes. Each death resolves
 * the victim's and the killer's names and colors, falling back to the localized boss or hero name
 * when no name was typed. It then clones the entry prefab and fills it with the killer first, then
 * the damage icon, then the victim.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TalviNix.UI
{
    public class WidgetVersusKillFeed : HUDWidget
    {
        [System.Serializable]
        public struct KillFeedIcon
        {
            public DamageType   damageType;
            public Sprite       icon;
            public Color        color;
        }

        [Header("References")]
        public KillFeedEntry        entryPrefab;
        public RectTransform        feedParent;

        [Header("Parameters")]
        public KillFeedIcon[]       killFeedIcons;

        private Dictionary<DamageType, KillFeedIcon>   _damageIcons;

        void Start()
        {
            entryPrefab.gameObject.SetActive(false);
        }

        public override void Initialize()
        {
            base.Initialize();
            
            _damageIcons = new Dictionary<DamageType, KillFeedIcon>();

            // Dictionary.Add throws on a repeated damage type, so each type may appear only once
            // in killFeedIcons.
            for (int i = killFeedIcons.Length - 1; i >= 0; --i)
                _damageIcons.Add(killFeedIcons[i].damageType, killFeedIcons[i]);

            GameManagers.Events.RegisterCallback("PlayerDeath", _OnPlayerDeath);
        }

        public override void Shutdown()
        {
            base.Shutdown();

            if (GameManagers.Events != null)
                GameManagers.Events.UnregisterCallback("PlayerDeath", _OnPlayerDeath);
        }

        private void _OnPlayerDeath(IEventData data)
        {
            var abilityData = data as Events.DeathEventData;

            if (abilityData == null)
                return;

            // These defaults cover deaths with no victim or no killer: an empty name in white.
            var playerName = string.Empty;
            var killerName = string.Empty;
            var playerColor = Color.white;
            var killerColor = Color.white;
            if (abilityData.player != null)
            {
                playerName = abilityData.player.Description.name;
                // An empty typed name falls back to the character's localized boss or hero name.
                // If the character is not found, the name stays empty.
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

                playerColor = abilityData.player.Description.color;
            }

            if (abilityData.killer != null)
            {
                killerName = abilityData.killer.Description.name;
                killerColor = abilityData.killer.Description.color;

                if (string.IsNullOrEmpty(killerName))
                {
                    var playerChar = GameManagers.Characters.GetPlayerCharacter(abilityData.killer);

                    if (playerChar != null)
                    {
                        switch (abilityData.killer.Faction)
                        {
                            case PlayerFaction.BOSS:
                                var bossData = playerChar.Parameters as BossParameters;
                                killerName = LocalizationManager.Instance.TryGetLocalizedText(bossData.nameTextId);
                                break;
                            case PlayerFaction.HERO:
                                var heroData = playerChar.Parameters as HeroParameters;
                                killerName = LocalizationManager.Instance.TryGetLocalizedText(heroData.heroName);
                                break;
                        }
                    }
                }
            }

            // A damage type missing from the table yields a default struct: no icon and a fully
            // transparent color.
            KillFeedIcon iconData;
            _damageIcons.TryGetValue(abilityData.damageType, out iconData);

            // The template prefab is hidden in Start, so each clone is activated explicitly.
            var feedEntry = Instantiate(entryPrefab, feedParent);
            feedEntry.gameObject.SetActive(true);

            // No extra number is passed, so the entry uses its default of 0 and leaves that label
            // alone.
            feedEntry.Setup(
                killerName, killerColor, iconData.icon, iconData.color, playerName, playerColor
                );
        }
    }
}
