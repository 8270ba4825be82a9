/*
 * Sells extra match countdown time. Interact hands the stock, time per unit and price per unit to
 * the totem menu. On confirm, the whole units bought are added to the match timer and subtracted
 * from unitsAvailable. The liquid animation then drains toward the fraction left of the stock read
 * in Start. Reaching zero uses the trigger and raises empty.
 */
using System.Collections;
using UnityEngine;

namespace TalviNix
{
	public class InteractionTotemFire : InteractionTotem
	{
		public int firePerUnit = 60;
		public int unitCost = 10;
		[Space]
		public Animator liquidAnim;
		public string drainLevelParam = "DrainLevel";
		public float drainTime = 0.5f;
		public float undrainedAmmount = 0.2f;

		int _initialFire;
		float _currentLevel = 1.0f;
		float _refDrainVel;
		Coroutine _drainRoutine;

		void Start()
		{
			_initialFire = unitsAvailable;
		}

		public override void Interact()
		{
			TalviNix.UI.TotemInteractionMenu.FireTotemParam fireParams = TalviNix.UI.TotemInteractionMenu.FireTotemParam.Create(trigger.GetInteractingPlayer().AvatarState.Inventory, currencyItem);
			fireParams.onConsumeCurency = _OnMenuConfirm;
			fireParams.unitsTotalStock = unitsAvailable;
			fireParams.firePerUnit = firePerUnit;
			fireParams.costPerUnit = unitCost;

			UI.TotemInteractionMenu.Open(fireParams);
		}

		private void _OnMenuConfirm(int currencySpent)
		{
			PlayerEntity triggeringPlayer = trigger.GetInteractingPlayer();

			unitsAvailable -= _ConsumeUnits(triggeringPlayer, currencySpent);
			_UpdateLevel((float)unitsAvailable / _initialFire);

			if (unitsAvailable <= 0)
			{
				trigger.Use();
				empty.Invoke();
			}
			use.Invoke();
		}

		protected override int _ConsumeUnits(PlayerEntity player, int count)
		{
			int units = count / unitCost;
			float fireGain = units * firePerUnit;

			float oldCountdown = GameManagers.Match.Timer.GetCountdownTime();
			float countdownDuration = GameManagers.Match.Timer.CountdownDuration;
			// Spending 35 at unitCost 10 buys 3 units, which add 180. A countdown of 100 with
			// duration 240 is clamped to 240, and the leftover 5 currency buys nothing.
			GameManagers.Match.Timer.SetCountdownTime(Mathf.Min(oldCountdown + fireGain, countdownDuration));
			GameManagers.Match.Timer.StartCountdown();

			return units;
		}

		private void _UpdateLevel(float newRatio)
		{
			if (_drainRoutine != null)
			{
				StopCoroutine(_drainRoutine);
			}
			_drainRoutine = StartCoroutine(_LevelRoutine(newRatio));
		}

		IEnumerator _LevelRoutine(float newLevel)
		{
			while (_currentLevel > newLevel)
			{
				_currentLevel = Mathf.SmoothDamp(_currentLevel, newLevel, ref _refDrainVel, drainTime);
				// With undrainedAmmount 0.2 the parameter runs from 0 to 0.8, giving 0.4 at level
				// 0.5; a target of 0 sets it straight to 1.
				liquidAnim.SetFloat(drainLevelParam, newLevel > 0 ? Mathf.Lerp(0.0f, 1.0f - undrainedAmmount, 1.0f - _currentLevel) : 1.0f);
				yield return null;
			}
		}
	}
}
