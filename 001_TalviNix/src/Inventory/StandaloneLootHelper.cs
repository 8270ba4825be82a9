/*
 * Grants items straight into a container and replays them as loot cutscenes in the menu. Every
 * OnItemDispatched event is queued in _pendingDispatch. The list overload of Run adds items, opens
 * loot boxes in place and falls back to a gift table when nothing was added. PlayLootCutscene
 * waits for the menu state, then plays one cutscene run per pending entry or per run of compact
 * entries.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TalviNix.Assets;
using TalviNix.Game;

namespace TalviNix.Inventory
{
	public class StandaloneLootHelper : ItemDispatcher
	{
		public ItemDispatchTable fallbackLootTable;
		public PackedAsset cutsceneAsset;

		private List<DispatchItem> _pendingDispatch;
		private bool _cutsceneIsRunning;

		/// <summary>
		/// True once any dispatched item is queued, until a finished cutscene routine clears the
		/// queue.
		/// </summary>
		public bool HasItemsForLootScreen { get { return _pendingDispatch.Count > 0; } }

		protected override void Awake()
		{
			base.Awake();
			_pendingDispatch = new List<DispatchItem>();

			OnItemDispatched += _OnItemDispatched;
		}

		private void OnDestroy()
		{
			OnItemDispatched -= _OnItemDispatched;
		}

		public override void Run(ItemDispatchTable itemTable, IItemContainer container = null)
		{
			base.Run(itemTable, container);
		}

		public void Run(List<DispatchItem> items, IItemContainer container = null)
		{
			int unitCountFinal = 0;

			// We dispatch list of items and items resulting from lootboxes.
			for (int i = 0; i < items.Count; i++)
			{
				int unitCount = 0;
				// Check item type for recursive lootbox opening
				RandomItemInfo randomItemInfo = items[i].info as RandomItemInfo;
				if (randomItemInfo != null)
				{
					// Give as much lootbox as stated in inventory
					while (items[i].quantity > 0)
					{
						// Each unit of the box is opened separately and the entry's quantity
						// counts down in place, so the caller's item ends with quantity 0.
						items[i].quantity--;

						List<DispatchItem> subItems = randomItemInfo.itemDispatchTable.Generate(container);
						for (int j = 0; j < subItems.Count; j++)
						{
							// Copy lootbox Source for result categorization
							subItems[j].Source = items[i].Source + 2;

							// Dispatch each sub item
							unitCount = container.AddItems(subItems[j].info, subItems[j].quantity);
							unitCountFinal += unitCount;
							// Only items that added at least one unit are reported, so an AddItems
							// result of 0 keeps them out of the cutscene queue.
							if (unitCount != 0 && OnItemDispatched != null)
							{
								OnItemDispatched(subItems[j]);
							}
						}
					}
				}
				else
				{
					unitCount = container.AddItems(items[i].info, items[i].quantity);
					unitCountFinal += unitCount;
					if (unitCount != 0 && OnItemDispatched != null)
					{
						OnItemDispatched(items[i]);
					}
				}
			}

			// When no unit at all was added, fallback items are marked as gifts and reported
			// through OnItemDispatched, which queues them for the cutscene.
			if(unitCountFinal == 0)
			{
				// Give fallback loot if its empty, convert it to gift
				List<DispatchItem> backupItemList = fallbackLootTable.Generate(container);
				for(int i = 0; i < backupItemList.Count; i++)
				{
					backupItemList[i].Source = DispatchItem.Sources.Gift;
					OnItemDispatched(backupItemList[i]);
				}
			}
		}

		private void _OnItemDispatched(DispatchItem item)
		{
			_pendingDispatch.Add(item);
		}

		public void PlayLootCutscene()
		{
			cutsceneAsset.Load((Object platformAsset) =>
			{
				StartCoroutine(_PlayCutsceneRoutine(platformAsset as PlatformAsset));
			}
			,typeof(PlatformAsset));
		}

		private bool _IsCutscenePossible()
		{
			return GameState<GameStateMenu>.IsActive && !_cutsceneIsRunning;
		}

		private IEnumerator _PlayCutsceneRoutine(PlatformAsset cutsceneAsset)
		{
			// Waits for the menu game state and for no other cutscene run from this helper.
			yield return new WaitUntil(() => _IsCutscenePossible());

			GameObject lootCutscene = GameObject.Instantiate(cutsceneAsset.@object as GameObject);
			LootCutscene gameCutscene = lootCutscene.GetComponent<LootCutscene>();

			// The finish callback only clears the flag, which releases the wait at the end of each
			// loop pass.
			gameCutscene.OnFinished += () =>
			{
				_cutsceneIsRunning = false;
			};

			List<DispatchItem> pendingItemsShortList = new List<DispatchItem>();

			for (int i = 0; i < _pendingDispatch.Count; i++)
			{
				var entry = _pendingDispatch[i];

				// Status text and mode follow each entry's source: both tournament sources use the
				// tournament title, all others the gift text.
				switch(entry.Source)
				{
					case DispatchItem.Sources.Tournament:
					case DispatchItem.Sources.Compact_Tournament:
					{
						gameCutscene.SetCustomStatus(LocalizationManager.Instance.TryGetLocalizedText("tournamentmenu_title"));
						gameCutscene.Mode = LootCutscene.LootMode.Tournament;
							
						break;
					}
				default:
					{
						gameCutscene.SetCustomStatus(LocalizationManager.Instance.TryGetLocalizedText("menu_loot_gift"));
						gameCutscene.Mode = LootCutscene.LootMode.Default;
						break;
					}
				}

				pendingItemsShortList.Clear();

				// Play one cutscene per groupable item
				if (entry.Source == DispatchItem.Sources.Compact_Tournament || entry.Source == DispatchItem.Sources.Compact_Gift)
				{
					// A compact entry collects the following entries with the same Source and i
					// moves to the last one taken, so pending sources Compact_Gift, Compact_Gift,
					// Gift play as two runs.
					for(int j = i; j < _pendingDispatch.Count; j++)
					{
						// Different category detected, stop search for this cutscene list
						if(_pendingDispatch[j].Source != entry.Source)
						{
							break;
						}

						// Add all compactable items to this cutscene view
						pendingItemsShortList.Add(_pendingDispatch[j]);

						i = j;
					}
				}
				else
				{
					pendingItemsShortList.Add(entry);
				}

				gameCutscene.Items = pendingItemsShortList;
				// Runs are chained: every run but the first skips fade-in, and every run before
				// the last skips fade-out and is marked repeatable.
				gameCutscene.RepatableCutscene = i < _pendingDispatch.Count - 1;
				gameCutscene.SkipFadeOut = i < _pendingDispatch.Count - 1;
				gameCutscene.SkipFadeIn = i > 0;

				// Trigger cutscene for the instance of this element
				_cutsceneIsRunning = true;
				gameCutscene.Play();

				// Wait for the upcoming gifts
				yield return new WaitUntil(() => !_cutsceneIsRunning);
			}
			
			// The one cutscene object serves all runs and is destroyed only after the queue is
			// cleared.
			_pendingDispatch.Clear();
			_cutsceneIsRunning = false;
			Destroy(gameCutscene.gameObject);
		}
	}
}
