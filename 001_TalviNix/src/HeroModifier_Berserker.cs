/*
 * While it is alive, this modifier spreads a configured damage modifier to allied targets within a
 * range that shrinks as charges are used. Setup registers the instance in a static set shared by
 * all berserkers. If it has an avatar stack, Setup also applies the damage modifier and extra rage
 * gain to that stack. It then starts a coroutine that checks one target of the affiliation
 * collection per frame, in turn. Each ally newly reached uses a charge, and at zero charges the
 * modifier removes itself. An ally that leaves range loses the damage modifier unless another
 * berserker still covers it, and the same happens to all allies on destroy.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace TalviNix
{
	public class HeroModifier_Berserker : Modifier
	{
		[Header("Parameters")]
		[TalviNix.Utils.EnumFlags]
		public TargetAffiliation berserkableAffiliation = TargetAffiliation.HeroArmy | TargetAffiliation.HeroPlayer;
		
		protected Events.HeroRageEventData _rageEventData = new Events.HeroRageEventData();
		private DamageModifierCommandData _chargeCountEventData = new DamageModifierCommandData();
		private DamageModifierCommandData _percentageBerserkEventData = new DamageModifierCommandData();
		private TargetManager.AttackTargetsCollection _berserkableCollection;
		private int _chargesLeft = 1;
		private float _squaredRange = 1f;
		private float _range = 1f;

		public float GetRange()
		{
			return _range;
		}

        public float GetRangeSqr()
		{
			return _squaredRange;
		}

		private void RefreshRanges()
		{
			// The range runs from radius × minRangeRatio at zero charges up to the full radius at
			// full charges. For example, radius 10, ratio 0.4, 3 charges and 1 left gives 10 ×
			// (0.4 + 1/3 × 0.6) = 6. Charges must be nonzero.
			_range = _config.radius * (_config.minRangeRatio + (float)_chargesLeft / _config.charges * (1f - _config.minRangeRatio));
			_squaredRange = _range * _range;
		}

		private void OnDrawGizmosSelected()
		{
			Gizmos.color = Color.magenta;
			Gizmos.DrawWireSphere(transform.position, GetRange());
		}

		/// <summary>
		/// Reverses Setup: unregisters the instance, ends the rage event, takes back the rage-gain
		/// bonus, and strips the damage modifier from every stack this instance applied it to.
		/// </summary>
		protected override void OnDestroy()
        {
            base.OnDestroy();

			if (_distCheck != null)
			{
				StopCoroutine(_distCheck);
			}

			_berserkers.Remove(this);
			_bsCount--;

			if (_stateStack != null)
			{
				_rageEventData.level = HeroRageLevel.Level3;
				if (GameManagers.Events)
				{
					GameManagers.Events.Trigger("RageAbilityEnd", _rageEventData);
				}

				_stateStack.GetHeroWeaponEffect().RageGainMultiplier -= _config.selfRageMultiplierAdditive;
			}

			if (_distCheck != null)
			{
				StopCoroutine(_distCheck);
			}

			RemoveThisFromAllStacks();
		}

		/// <summary>
		/// Shared by all instances so NotWithinDistance can ask whether another berserker still
		/// holds a stack.
		/// </summary>
		private static HashSet<HeroModifier_Berserker> _berserkers;
		private static int _idx;
		private static int _bsCount;
		private Coroutine _distCheck;
		/// <summary>
		/// The stacks this instance gave the damage modifier to.
		/// </summary>
		private HashSet<ModifierStack> _modifierStacks;
		private HeroModifierParams_Berserker _config;
		public const ushort c_chargeCountEvent = 2;
		public const ushort c_berserkFxPlayExtra = 3;
		int _modifierId;
		float _initRageMulti;
		bool _comboTriggered;

		public override void Setup(int id, ModifierStack modifierStack)
		{

			if (_berserkers == null)
			{
				_berserkers = new HashSet<HeroModifier_Berserker>();
			}
			_berserkers.Add(this);
			_bsCount++;

			// base.Setup must run before _parameters and _modifierStack are read below.
			base.Setup(id, modifierStack);

			_config = (HeroModifierParams_Berserker)_parameters;

			_modifierStacks = new HashSet<ModifierStack>();
			_stateStack = _modifierStack as AvatarStateModifierStack;

			_berserkableCollection = GameManagers.Targeting.GetTargetCollection(berserkableAffiliation);

			// Resolves the damage modifier's name to the id used for every add, lookup and
			// removal.
			MatchMode.Parameters.GetModifier(_config.damageModifier.name, out _modifierId);

			AttackTarget target = GameManagers.Targeting.GetAttackTargetById(_modifierStack.Id);
			if (target != null)
			{
				// The team stays at 0 if no attack target matches the owner's id.
				_teamId = target.GetTeamId();
			}

			if (_stateStack != null)
			{
				_rageEventData.player = _stateStack.GetAvatarState().player.character.RoomPlayer;
				_rageEventData.level = HeroRageLevel.Level3;
				_stateStack.AddModifier(_modifierId, modifierStack.Id);
				GameManagers.Events.Trigger("RageAbilitySuccess", _rageEventData);

				_stateStack.GetHeroWeaponEffect().RageGainMultiplier += _config.selfRageMultiplierAdditive;
			}

			_chargeCountEventData.modifierCommandId = HeroModifier_Berserker.c_chargeCountEvent;
			// Charges reset to the configured count, so RefreshRanges starts at the full radius
			// before the coroutine begins.
			_chargesLeft = _config.charges;
			RefreshRanges();

			_distCheck = StartCoroutine(DistanceCheckRoutine());
		}

		private int _teamId;

		AvatarStateModifierStack _stateStack;

		/// <summary>
		/// Each loop pass yields once, so with N targets each one is revisited every N frames. The
		/// index advances before it is used, so index 0 is checked after the last target. An empty
		/// collection resets the index.
		/// </summary>
		private IEnumerator DistanceCheckRoutine()
		{
			yield return null;

			int index = 0;
			while (true)
			{
				yield return null;

				if (_berserkableCollection.Count == 0)
				{
					index = 0;
					continue;
				}

				if (index < _berserkableCollection.Count - 1)
				{
					index++;
				}
				else
				{
					index = 0;
				}

				// Only targets on the same team are considered, and distances are compared
				// squared.
				if (_berserkableCollection[index].GetTeamId() == _teamId)
				{
					if (VectorMath.V3DeltaSqrMagnitude(transform.position, _berserkableCollection[index].transform.position) < _squaredRange)
					{
						WithinDistance(_berserkableCollection[index].GetModifierStack());
					}
					else
					{
						NotWithinDistance(_berserkableCollection[index].GetModifierStack());
					}
				}
			}
		}

		private void WithinDistance(ModifierStack stack)
		{
			// Stacks that already carry the modifier, whoever applied it, are skipped and use no
			// charge.
			if (stack && stack.GetModifierById(_modifierId) == null)
			{
				if (stack.AddModifier(_modifierId, _modifierStack.Id))
				{
					stack.GetModifierById(_modifierId).UpdateDuration(_config.chargeDurationOverride);

					_percentageBerserkEventData.modifierCommandId = c_berserkFxPlayExtra;
					// Uses the charge count before the decrement, so it equals the current range
					// ratio × 100. In the example above, the first ally reached at 3 of 3 charges
					// sends 100, and the next one sends 80.
					_percentageBerserkEventData.damage = (ushort)(100.0f * (_config.minRangeRatio + (float)_chargesLeft / _config.charges * (1f - _config.minRangeRatio)));
					SendToEffect(_percentageBerserkEventData);

					_chargesLeft--;
					_chargeCountEventData.damage = (ushort)_chargesLeft;
					SendToEffect(_chargeCountEventData);
                    RefreshRanges();

					// The teamwork event fires once per instance, and only for a stack other than
					// the caster's own.
					if (_stateStack && !_comboTriggered && stack.Id != _stateStack.Id)
					{
						GameManagers.Events.Trigger("TeamworkSuccess", Events.ComboSuccessData.Create(_stateStack.GetAvatarState().player.character.RoomPlayer, "Berserk"));
						_comboTriggered = true;
					}

					_modifierStacks.Add(stack);

					if (_chargesLeft <= 0)
					{
						// At zero charges this modifier removes itself, by its own id, from its
						// owner's stack.
						_modifierStack.RemoveModifier(_id);
					}
				}
			}
		}

		private void NotWithinDistance(ModifierStack stack)
		{
			// Acts only on stacks this instance applied. The stack is dropped from the set first,
			// so the loop below looks only at other berserkers.
			if (stack && _modifierStacks.Contains(stack))
			{
				_modifierStacks.Remove(stack);

				foreach (HeroModifier_Berserker berserk in _berserkers)
				{
					// All berserkers share the same modifier id, so if another one still covers
					// the stack, the modifier is left in place.
					if (berserk != this && berserk._BerserkedByThis(stack))
						return;
				}

				stack.RemoveModifier(_modifierId);
			}
		}

		private void RemoveThisFromAllStacks()
		{
			for (int i = 0; i < _berserkableCollection.Count; ++i)
			{
				NotWithinDistance(_berserkableCollection[i].GetModifierStack());
			}
		}

		private bool _BerserkedByThis(ModifierStack stack)
		{
			return _modifierStacks.Contains(stack);
		}
	}
}
