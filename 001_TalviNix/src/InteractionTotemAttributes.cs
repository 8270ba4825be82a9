/*
 * Trades currency for level-up progress on one level-up condition. Interact opens the totem menu
 * with the player's inventory and their dynamic level-up listener. When the menu confirms,
 * _ConsumeUnits adds ticks to that listener. unitsAvailable is not reduced here; empty is raised
 * by _OnLevelUpEvent when the matching condition reaches its level cap.
 */
using TalviNix.Inventory;
using TalviNix.LevelUp;
using TalviNix.UI;
using UnityEngine;

namespace TalviNix
{
	public class InteractionTotemAttributes : InteractionTotem
	{
		public int conditionId;
		public int levelTicksPerUnit = 1;
		[Space]

		public PlayerInteractionTrigger interactionTrigger;

		private void Awake()
		{
		}

		public override void Interact()
		{
			PlayerEntity triggeringPlayer = trigger.GetInteractingPlayer();
			IItemContainer inventory = triggeringPlayer.AvatarState.Inventory;

			LevelUpCondition_Dynamic.DynamicLevelUpListener levelUpListener = GameManagers.LevelUp.GetLevelUpListener(triggeringPlayer.AvatarState, conditionId) as LevelUpCondition_Dynamic.DynamicLevelUpListener;
			TotemInteractionMenu.LevelUpTotemParam totemParams = TotemInteractionMenu.LevelUpTotemParam.Create(inventory, currencyItem, levelUpListener);
			totemParams.onConsumeCurency = _OnMenuConfirm;
			TotemInteractionMenu.Open(totemParams);
		}

		private void _OnMenuConfirm(int currencySpent)
		{
			PlayerEntity triggeringPlayer = trigger.GetInteractingPlayer();
			_ConsumeUnits(triggeringPlayer, currencySpent);
			use.Invoke();
		}

		private void _OnLevelUpEvent(IEventData data)
		{
			Events.LevelUpEventData luEvent = data as Events.LevelUpEventData;
			if (luEvent == null)
				return;

			if (conditionId != luEvent.levelUpConditionId)
				return;

			LevelUpCondition_Dynamic conditions = GameManagers.LevelUp.GetLevelUpData(luEvent.levelUpConditionId) as LevelUpCondition_Dynamic;
			if (luEvent.levelUpConditionLevel == conditions.GetLevelCap())
			{
				empty.Invoke();
			}
		}

		private void OnDestroy()
		{
		}

		protected override int _ConsumeUnits(PlayerEntity player, int count)
		{
			if (GameManagers.LevelUp)
			{
				LevelUpConditionListener levelUpListener = GameManagers.LevelUp.GetLevelUpListener(player.AvatarState, conditionId);
				if (levelUpListener != null)
				{
					LevelUpCondition_Dynamic.DynamicLevelUpListener levelUpTicksListener = levelUpListener as LevelUpCondition_Dynamic.DynamicLevelUpListener;
					if (levelUpTicksListener != null)
					{
						// Each currency unit becomes levelTicksPerUnit ticks, so 5 spent at 2
						// ticks per unit adds 10. It returns 0 when there is no LevelUp manager or
						// no dynamic listener.
						levelUpTicksListener.AddLevelUpTicks(count * levelTicksPerUnit);
						return count;
					}
				}
			}

			return 0;
		}

		public override int GetInteractionCost()
		{
			LevelUpCondition_Dynamic.DynamicLevelUpListener levelUpTicksListener = GameManagers.LevelUp.GetLevelUpListener(interactionTrigger.GetInteractingPlayer().AvatarState, conditionId) as LevelUpCondition_Dynamic.DynamicLevelUpListener;
			// Currency needed for the current level: tickCount 30 at levelTicksPerUnit 2 gives 15,
			// and integer division drops any remainder. The player is read from
			// interactionTrigger, not trigger.
			return levelUpTicksListener.ConditionParams.levelUps[levelUpTicksListener.CurrentLevel].tickCount / levelTicksPerUnit;
		}

		public override bool CheckAffordability(int currentAmount)
		{
			// Uses the base cost, the smaller of held currency and unitsAvailable, and needs
			// strictly more than it: 5 held with 10 units left gives cost 5 and fails.
			int cost = base.GetInteractionCost();
			return (currentAmount > cost);
		}
	}
}
