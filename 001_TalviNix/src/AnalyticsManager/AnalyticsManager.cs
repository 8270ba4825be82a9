/*
 * Turns game events into Unity Analytics custom events. Each Send method builds a fixed event name
 * and a small string-keyed parameter dictionary, then hands both to SendCustomAnalyticsEvent, the
 * single call into Unity Analytics. Calls go through the instance registered in
 * GameManagers.Analytics during Awake rather than through this, so that registration must happen
 * before any Send method runs. SendItemUnlocked is a dispatcher that picks the item-specific
 * method from the item's runtime type. MatchUnitsCount is a settable counter that none of these
 * methods read.
 */
namespace TalviNix.AnalyticsManager
{
	using Inventory;
	using System.Collections.Generic;
	using UnityEngine;
	using UnityEngine.Analytics;

	public class AnalyticsManager : MonoBehaviour
	{
		public int MatchUnitsCount { get; set; }

		void Awake()
		{
			// Register Singleton
			GameManagers.Analytics = this;
			// Keeps the GameObject alive across scene loads, so the instance stored in
			// GameManagers.Analytics stays usable after the scene that created it unloads.
			DontDestroyOnLoad(gameObject);

		}

		// Unlock item cases
		public void SendItemUnlocked(ItemInfo itemInfo, int quantity)
		{
			// Matches on the exact runtime type, so a subclass of any of these four info types
			// sends nothing, and neither does an item of any other type.
			System.Type itemType = itemInfo.GetType();
			if (itemType == typeof(ArenaCardInfo))
			{
				SendItemArenaUnlockedEvent(((ArenaCardInfo)(itemInfo)).mapName);
			}
			else if (itemType == typeof(AvatarCardInfo))
			{
				AvatarCardInfo avatarCardInfo = itemInfo as AvatarCardInfo;
				// The faction picks the viking or boss event in SendItemAvatarUnlockedEvent, and
				// avatarType is sent as avatar_id.
				SendItemAvatarUnlockedEvent(avatarCardInfo.avatar.Faction, avatarCardInfo.avatar.avatarType);
			}
			else if (itemType == typeof(CosmeticItemInfo))
			{
				CosmeticItemInfo cosmeticInfo = itemInfo as CosmeticItemInfo;
				SendItemCosmeticUnlockedEvent(cosmeticInfo.elementId);

			}
			else if (itemType == typeof(ShardsInfo))
			{
				// quantity is used only for shards, where it becomes shards_delta; the arena,
				// avatar and cosmetic cases ignore it.
				SendItemShardsGainEvent(quantity);
			}
		}


		public void SendEnterValhalla()
		{
			// Each wrapper calls through GameManagers.Analytics, so it depends on that field being
			// set rather than on the instance it is invoked on.
			GameManagers.Analytics.SendCustomAnalyticsEvent("enter_valhalla");
		}

		public void SendEnterBossgard()
		{
			GameManagers.Analytics.SendCustomAnalyticsEvent("bossgard_survival_enter");
		}

		public void SendOpenSocial(string socialName)
		{
			GameManagers.Analytics.SendCustomAnalyticsEvent("campaign_name",
				new Dictionary<string, object>()
				{
					{"campaign_name", socialName },
				}
			);
		}


		public void SendBossgardRoundStart(int avatarId, int gadgetId)
		{
			GameManagers.Analytics.SendCustomAnalyticsEvent("bossgard_survival_round",
				new Dictionary<string, object>()
				{
					{"avatar_id", avatarId },
					{"gadget_id", gadgetId }
				}
			);
		}

		/// <summary>
		/// The argument is sent as match_units; MatchUnitsCount is neither read nor updated here.
		/// </summary>
		public void SendMatchTimeUnitsIncresed(int matchTimeUnits)
		{
			GameManagers.Analytics.SendCustomAnalyticsEvent("match_time_units_increase",
				new Dictionary<string, object>()
				{
					{"match_units", matchTimeUnits }
				}
			);
		}

		public void SendItemCosmeticUnlockedEvent(int elementId)
		{
			GameManagers.Analytics.SendCustomAnalyticsEvent("item_cosmetic_unlocked",
				new Dictionary<string, object>()
				{
					{"item_id", elementId }
				}
			);
		}

		/// <summary>
		/// Unlike the other item events, the parameter key repeats the event name, with the arena's
		/// map name as its value.
		/// </summary>
		public void SendItemArenaUnlockedEvent(string arenaName)
		{
			GameManagers.Analytics.SendCustomAnalyticsEvent("item_arena_unlocked",
				new Dictionary<string, object>()
				{
					{"item_arena_unlocked", arenaName }
				}
			);
		}

		public void SendItemAvatarUnlockedEvent(PlayerFaction faction, int avatarId)
		{
			// HERO maps to item_viking_unlocked and BOSS to item_boss_unlocked; any other faction
			// value leaves the switch without sending an event.
			switch (faction)
			{
				case PlayerFaction.HERO:
					GameManagers.Analytics.SendCustomAnalyticsEvent("item_viking_unlocked",
						new Dictionary<string, object>()
						{
							{"avatar_id", avatarId }
						}
					);
					break;

				case PlayerFaction.BOSS:
					GameManagers.Analytics.SendCustomAnalyticsEvent("item_boss_unlocked",
						new Dictionary<string, object>()
						{
							{"avatar_id", avatarId }
						}
					);
					break;
			}
		}

		public void SendItemShardsGainEvent(int amount)
		{
			GameManagers.Analytics.SendCustomAnalyticsEvent("item_shards_gained",
				new Dictionary<string, object>()
				{
					{"shards_delta", amount }
				}
			);
		}

		/// <summary>
		/// The shards spent to reach newFavorLevel go under shards_delta, the same key
		/// SendItemShardsGainEvent uses for shards gained.
		/// </summary>
		public void SendGodBuyFavor(int godId, int newFavorLevel, int cost)
		{
			GameManagers.Analytics.SendCustomAnalyticsEvent("god_level_up",
				new Dictionary<string, object>()
				{
					{"god_id", godId },
					{"god_favor", newFavorLevel },
					{"shards_delta", cost }
				}
			);
		}

		/// <summary>
		/// cost and balance are reported as given; nothing here computes the balance, so the caller
		/// decides whether it is taken before or after the purchase.
		/// </summary>
		public void SendItemCosmeticPurchaseEvent(int elementId, int cost, int balance)
		{
			GameManagers.Analytics.SendCustomAnalyticsEvent("item_cosmetic_purchase",
				new Dictionary<string, object>()
				{
					{"item_id", elementId },
					{"item_cost", cost },
					{"shards_balance", balance }
				}
			);
		}

		public void SendItemAvatarPurchaseEvent(PlayerFaction faction, int avatarType, int cost, int balance)
		{
			// Same faction split as the unlock event: HERO sends item_vikings_purchase, BOSS sends
			// item_boss_purchase, and other factions send nothing.
			switch (faction)
			{
				case PlayerFaction.HERO:
					GameManagers.Analytics.SendCustomAnalyticsEvent("item_vikings_purchase",
						new Dictionary<string, object>()
						{
							{"avatar_id", avatarType },
							{"item_cost", cost },
							{"shards_balance", balance }
						}
					);
					break;

				case PlayerFaction.BOSS:
					GameManagers.Analytics.SendCustomAnalyticsEvent("item_boss_purchase",
						new Dictionary<string, object>()
						{
							{"avatar_id", avatarType },
							{"item_cost", cost },
							{"shards_balance", balance }
						}
					);
					break;
			}
		}



		/// <summary>
		/// Send notification to analytics that a player started a new campagin called <name>
		/// </summary>
		/// <param name="name"></param>
		public void SendCampaignStart(string name)
		{
			GameManagers.Analytics.SendCustomAnalyticsEvent("campaign_start",
			new Dictionary<string, object>() {
					{ "campaign_name", name },
				});
		}

		/// <summary>
		/// Send notification to analytics that a player retried the same campaign called <name>
		/// </summary>
		/// <param name="name"></param>
		public void SendCampaignReplay(string name)
		{
			GameManagers.Analytics.SendCustomAnalyticsEvent("campaign_replay",
			new Dictionary<string, object>() {
					{ "campaign_name", name },
				});
		}

		/// <summary>
		/// Send notification to analytics the player bought a chapter skip of campaign called <name>
		/// The chapter specifies the begin step of the tutorial
		/// </summary>
		/// <param name="name"></param>
		/// <param name="chapter"></param>
		public void SendCampaignSkip(string name, int chapter)
		{
			GameManagers.Analytics.SendCustomAnalyticsEvent("campaign_skip",
			new Dictionary<string, object>()
			{
				{ "campaign_name", name },
				{ "campaign_chapter", chapter },
			});
		}

		/// <summary>
		/// Send notification to analytics that the player completed the campaign called <name>
		/// </summary>
		/// <param name="name"></param>
		public void SendCampaignComplete(string name)
		{
			GameManagers.Analytics.SendCustomAnalyticsEvent("campaign_complete",
			new Dictionary<string, object>() {
					{ "campaign_name", name },
				});
		}

		/// <summary>
		/// Send notification to analytics about the current progression of an antagonist
		/// The campaign name specifies the antagonist, the chapter specifies the current progression
		/// </summary>
		/// <param name="name"></param>
		/// <param name="chapter"></param>
		public void SendCampaignChapter(string name, int chapter)
		{
			GameManagers.Analytics.SendCustomAnalyticsEvent("campaign_chapter",
			new Dictionary<string, object>() {
					{ "campaign_name", name },
					{ "campaign_chapter", chapter },
				});
		}

		/// <summary>
		/// Passes the event name and dictionary straight to Analytics.CustomEvent; data defaults to
		/// null for events without parameters, such as enter_valhalla.
		/// </summary>
		public void SendCustomAnalyticsEvent(string eventName, Dictionary<string, object> data = null)
		{
			Analytics.CustomEvent(eventName, data);
		}
	}
}
