/*
 * Sells healing. Interact passes the player's inventory, avatar state, stock, health per unit and
 * price per unit to the life menu. On confirm, the whole units bought heal the player and reduce
 * unitsAvailable. The liquid animation then drains toward the fraction left of the stock captured
 * in Start. Reaching zero uses the trigger and raises empty.
 */
using System.Collections;
using UnityEngine;

namespace TalviNix
{
	public class InteractionTotemHP : InteractionTotem
	{
		public int hpPerUnit = 300;
		public int unitCost = 10;
		[Space]
		public Animator liquidAnim;
		public string drainLevelParam = "DrainLevel";
		public float drainTime = 0.5f;

		int _initialHealUnits;
		float _currentLevel = 1.0f;
		float _refDrainVel;
		Coroutine _drainRoutine;

		void Start()
		{
			_initialHealUnits = unitsAvailable;
		}

		public override void Interact()
		{
			PlayerEntity player = trigger.GetInteractingPlayer();

			TalviNix.UI.TotemInteractionMenu.LifeTotemParam fireParams = TalviNix.UI.TotemInteractionMenu.LifeTotemParam.Create(player.AvatarState.Inventory, currencyItem, player.AvatarState);
			fireParams.onConsumeCurency = _OnMenuConfirm;
			fireParams.unitsTotalStock = unitsAvailable;
			fireParams.healthPerUnit = hpPerUnit;
			fireParams.costPerUnit = unitCost;

			UI.TotemInteractionMenu.Open(fireParams);
		}

		private void _OnMenuConfirm(int currencySpent)
		{
			PlayerEntity triggeringPlayer = trigger.GetInteractingPlayer();

			unitsAvailable -= _ConsumeUnits(triggeringPlayer, currencySpent);
			_UpdateLevel((float)unitsAvailable / _initialHealUnits);

			if (unitsAvailable <= 0)
			{
				trigger.Use();
				empty.Invoke();
			}
			use.Invoke();
		}

		protected override int _ConsumeUnits(PlayerEntity player, int currencyCount)
		{
			int units = currencyCount / unitCost;
			float heal = units * hpPerUnit;

			// Spending 25 at unitCost 10 buys 2 units, which request 600 hit points. HealDelivered
			// reports the amount that AddResource returns, and the leftover currency buys nothing.
			float delivered = player.ModifierStack.AddResource(ModifierStack.ModifiableParameters.HitPoints, heal);

			GameManagers.Events.Trigger("HealDelivered", Events.HealEventData.Create(player.character.RoomPlayer, delivered));

			return units;
		}

		private void _UpdateLevel(float newRatio)
		{
			if (_drainRoutine != null)
			{
				// Stopping the running drain keeps a single coroutine writing the parameter, and
				// _refDrainVel carries over so the motion stays smooth.
				StopCoroutine(_drainRoutine);
			}
			_drainRoutine = StartCoroutine(_LevelRoutine(newRatio));
		}

		IEnumerator _LevelRoutine(float newLevel)
		{
			while (_currentLevel > newLevel)
			{
				_currentLevel = Mathf.SmoothDamp(_currentLevel, newLevel, ref _refDrainVel, drainTime);
				liquidAnim.SetFloat(drainLevelParam, 1.0f - _currentLevel);
				yield return null;
			}
		}
	}
}
