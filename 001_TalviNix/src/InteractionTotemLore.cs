/*
 * Free totem that grants and shows one lore entry. The first Interact picks it: a set loreInfo is
 * used as is; otherwise one of the least-generated entries in loreParameters is chosen at random,
 * and its GeneratedCount is raised so later totems lean toward others. The entry is added to the
 * user's items if missing, then the lore menu opens. Totems sharing a list share one page set.
 */
using TalviNix.Inventory;
using TalviNix.UI;
using UnityEngine;

namespace TalviNix
{
	public class InteractionTotemLore : InteractionTotem
	{
		[Header("Parameters")]
		public ItemInfoList loreParameters;
		[Space, Header("Menu Setup")]
		public LoreMenu.LoreMenuParameters loreMenuParameters;

		private static System.Collections.Generic.Dictionary<ItemInfoList, System.Collections.Generic.HashSet<int>> _lorePagesTable;
		private static System.Collections.Generic.Dictionary<LoreInfo, int> _loreDesirabilityTable;
		private System.Collections.Generic.HashSet<int> _sharedLorePages; // This way, if there are several totems with the same list, they won't reset the pages.

		private bool _freshTotem;
		private bool _readyTotem;

		public System.Collections.Generic.HashSet<int> SharedLorePages
		{
			get
			{
				// With no list the totem keeps its own set. Otherwise the set for that list is
				// fetched or created, and TryGetValue writes it into _sharedLorePages either way.
				if (loreParameters == null)
				{
					if (_sharedLorePages == null)
					{
						_sharedLorePages = new System.Collections.Generic.HashSet<int>();
					}
				}
				else if (!_lorePagesTable.TryGetValue(loreParameters, out _sharedLorePages))
				{
					_sharedLorePages = new System.Collections.Generic.HashSet<int>();
					_lorePagesTable.Add(loreParameters, _sharedLorePages);
				}

				return _sharedLorePages;
			}
		}

		private void Awake()
		{
			if (_lorePagesTable == null)
			{
				_lorePagesTable = new System.Collections.Generic.Dictionary<ItemInfoList, System.Collections.Generic.HashSet<int>>();
			}

			if (_loreDesirabilityTable == null)
			{
				_loreDesirabilityTable = new System.Collections.Generic.Dictionary<LoreInfo, int>();
			}
		}

		private void Start()
		{

		}

		private void OnDestroy()
		{
			// _sharedLorePages is only set once SharedLorePages has been read, so a totem that
			// never read it removes nothing.
			if (_sharedLorePages != null && loreMenuParameters.loreInfo != null && _sharedLorePages.Contains(loreMenuParameters.loreInfo.id))
			{
				_sharedLorePages.Remove(loreMenuParameters.loreInfo.id);
			}
		}

		public override bool CheckAffordability(int currentAmount)
		{
			// We do not check balance for activation
			return true;
		}

		public override int GetInteractionCost()
		{
			return 0;
		}

		private void _SetupLoreItem()
		{
			if (loreMenuParameters.loreInfo != null)
			{
				if (!SharedLorePages.Contains(loreMenuParameters.loreInfo.id))
				{
					SharedLorePages.Add(loreMenuParameters.loreInfo.id);
				}
				_readyTotem = true;
			}
			else
			{
				System.Collections.Generic.List<LoreInfo> bestCandidates = new System.Collections.Generic.List<LoreInfo>();
				int bestDesirability = int.MaxValue;

				// Counts of 2, 0, 0 and 1 give best 0 with two tied candidates, and an entry the
				// user doesn't hold counts as 0. Ties are all kept, so the reverse loop does not
				// bias the pick.
				for (int i = loreParameters.itemInfoList.Length - 1; i >= 0; i--)
				{
					// Get item and how many times it has been seen
					LoreInfo candidate = loreParameters.itemInfoList[i] as LoreInfo;
					ItemLore loreItem = GameManagers.Inventory.GetUserItems().GetItem<ItemLore>(candidate);
					int desirability = (loreItem == null) ? 0 : loreItem.GeneratedCount;

					if (desirability <= bestDesirability)
					{
						if (desirability < bestDesirability)
						{
							bestCandidates.Clear();
							bestDesirability = desirability;
						}
						bestCandidates.Add(candidate);
					}
				}

				loreMenuParameters.loreInfo = bestCandidates[Random.Range(0, bestCandidates.Count)];
				_readyTotem = true;
				_freshTotem = true;
			}
		}

		public override void Interact()
		{
			// With a cost of 0 and affordability always true, the base call spends nothing. It
			// raises denied if the player holds no currencyItem, and empty if unitsAvailable is 0.
			base.Interact();
			if (!_readyTotem)
			{
				_SetupLoreItem();
			}

			if (_readyTotem)
			{
				ItemLore loreItem = GameManagers.Inventory.GetUserItems().GetItem<ItemLore>(loreMenuParameters.loreInfo);
				if (loreItem == null)
				{
					GameManagers.Inventory.GetUserItems().AddItems(loreMenuParameters.loreInfo, 1);
					loreItem = GameManagers.Inventory.GetUserItems().GetItem<ItemLore>(loreMenuParameters.loreInfo);
				}

				// Only a random pick sets _freshTotem, so a set loreInfo never raises
				// GeneratedCount, and each totem counts once however often it is used.
				if (_freshTotem)
				{
					_freshTotem = false;

					// Increase desirability
					loreItem.GeneratedCount += 1;
				}
			}

			SimpleMenu<LoreMenu>.Show(loreMenuParameters);
		}
	}
}
