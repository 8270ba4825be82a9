/*
 * Boss gadget that fills the rage meter at once and charges hit points for it, scaled by a cost
 * curve over how full the meter already was.
 */
using UnityEngine;

namespace TalviNix
{
	public class BossGadgetEffect_Enrage : BossGadgetEffect_Base
	{
		private BossGadgetParams_Enrage	_enrageConfig;

		public override bool CanBeUsed
		{
			get {
				return base.CanBeUsed
					&& !_bAS.IsRaging
					&& _bAS.RagePoints < _bAS.maxRagePoints;
			}
		}
		public override bool IsUnderUse
		{
			get {
				return _bAS.RagePoints >= _bAS.maxRagePoints
					|| _bAS.IsRaging;
			}
			protected set { }
		}

		public override void Setup( AvatarState owner, int itemId, string paramsKey)
		{
			base.Setup( owner, itemId, paramsKey);

			_enrageConfig = (BossGadgetParams_Enrage)_parameters;
		}

		public override void TriggerEffect()
		{
			base.TriggerEffect();

			AvatarState.TriggerItemEffectEvent( itemId, (int)GadgetActions.r_start);

			// Read before RagePoints is set to maximum; for example, 30 of 100 points evaluates
			// the curve at 0.3.
			float costMultiplier = _enrageConfig.costCurve.Evaluate(Mathf.InverseLerp(0f, _bAS.maxRagePoints, _bAS.RagePoints));
			_bAS.RagePoints = AvatarState.maxRagePoints;
			
			// The cost stays within the current phase. With 1000 max HP, upgradeAtPercentage 0.5,
			// maxHpCostRatio 0.2 and a curve value of 1, 100 HP is removed. HP never drops below 1
			// once upgraded, or below 500 before the upgrade.
			if( _bAS.Upgraded)
			{
				_bAS.HitPoints = Mathf.Clamp( _bAS.HitPoints - _bAS.MaxHitPoints * _bossParams.upgradeAtPercentage * _enrageConfig.maxHpCostRatio * costMultiplier, 1f, _bAS.MaxHitPoints * _bossParams.upgradeAtPercentage);
			}
			else
			{
				_bAS.HitPoints = Mathf.Clamp( _bAS.HitPoints - (_bAS.MaxHitPoints - _bAS.MaxHitPoints * _bossParams.upgradeAtPercentage) * _enrageConfig.maxHpCostRatio * costMultiplier, _bAS.MaxHitPoints * _bossParams.upgradeAtPercentage, _bAS.MaxHitPoints);
			}
		}
	}
}
