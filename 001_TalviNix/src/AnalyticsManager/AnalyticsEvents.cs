/*
 * Collects the string keys for analytics events and for the parameters sent with them as public
 * constants, so every caller uses the same spelling. The event keys come first, then the two
 * survival-mode events, then the parameter keys in two groups.
 */
using UnityEngine;

namespace TalviNix.AnalyticsManager
{
    public static class AnalyticsEvents
    {
        /// <summary>
        /// Each value is a const, so it is copied into the calling code at compile time. Assemblies
        /// built against an older value keep sending that older string until they are rebuilt.
        /// </summary>
        public const string c_eventCampaignStart = "campaign_start";
        public const string c_eventCampaignReplay = "campaign_replay";
        public const string c_eventCampaignComplete = "campaign_complete";
        public const string c_eventCampaignSkip = "campaign_skip";
        public const string c_eventCampaignChapter = "campaign_chapter";
        public const string c_eventEnterValhalla = "enter_valhalla";
        public const string c_eventMenuCustomizationBoss = "menu_cust_boss";
        public const string c_eventMenuCustomizationViking = "menu_cust_viking";
        public const string c_eventMenuUseSocial = "menu_open_social";
        /// <summary>
        /// Code that refers to this constant sends the string on the right, whatever the constant's
        /// name suggests.
        /// </summary>
        public const string c_eventMatchEnd = "match_time_units_increase";
        public const string c_eventGodLevelUp = "god_level_up";
        public const string c_eventItemCosmeticPurchase = "item_cosmetic_purchase";
        public const string c_eventVikingPurchase = "item_vikings_purchase";
        public const string c_eventBossPurchase = "item_boss_purchase";
        public const string c_eventItemCosmeticUnlocked = "item_cosmetic_unlocked";
        public const string c_eventItemVikingUnlocked = "item_viking_unlocked";
        public const string c_eventItemBossUnlocked = "item_boss_unlocked";
        public const string c_eventItemArenaUnlocked = "item_arena_unlocked";
        public const string c_eventItemShardsGained = "item_shards_gained";

        /// <summary>
        /// These two event keys carry their own prefix, unlike the event keys above.
        /// </summary>
        public const string c_eventSurvivalEnter = "bossgard_survival_enter";
        public const string c_eventSurvivalRound = "bossgard_survival_round";

        /// <summary>
        /// Parameter keys begin here; they name fields inside an event rather than events
        /// themselves.
        /// </summary>
        public const string c_paramTimelapse = "time_elapsed";
        public const string c_paramMatchUnits = "match_units";
        public const string c_paramItemId = "item_id";
        public const string c_paramElementId = "item_id";
        public const string c_paramItemCost = "item_cost";
        public const string c_paramShardsBalance = "shards_balance";
        public const string c_paramShardsDelta = "shards_delta";

        public const string c_paramAvatarId = "avatar_id";
        public const string c_paramGadgetId = "gadget_id";
        public const string c_paramMapName = "map_name";
        public const string c_paramGodId = "god_id";
        public const string c_paramGodFavor = "god_favor";
        public const string c_paramCampaignName = "campaign_name";
        public const string c_paramSocialName = "campaign_name";
        public const string c_paramCampaignChapter = "campaign_chapter";
    }

}
