using UnityEngine;

namespace TalviNix.Start
{
    /// <summary>
    /// The loot cutscene the PlayFab object's loot helper plays at the menu for the remote loot it has given (served as
    /// its bundle, which the helper's cutscene asset names in data/components_services.json): the match's loot cutscene
    /// (MatchLoot), its chests readying their button ("BtnReady"), the button (@OpenChest) opening the chest and claiming
    /// the loot, and the fade out (data/components_campaign.json).
    /// </summary>
    public static class Loot
    {
        public static void Register()
        {
            Bundles.Add("ui/lootcutscene", Modes.PlatformAsset(MatchLoot.Cinematic("LootCutscene")));
        }
    }
}
