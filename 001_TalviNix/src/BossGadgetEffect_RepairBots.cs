/*
 * Boss gadget that activates a minion spawner for repair bots. The bot cap is read from its params
 * and applied both to the spawner and to IsUnderUse.
 */
using UnityEngine;

namespace TalviNix
{
	public class BossGadgetEffect_RepairBots : BossGadgetEffect_Base
	{
		[Header("References")]
		public	MinionSpawner					minionSpawner;

		private	int								_maxNumberOfBots		= 1;

		public override bool IsUnderUse
		{
			get {
				return base.IsUnderUse
					|| minionSpawner.GetMinionCount() >= _maxNumberOfBots;
			}
			protected set { base.IsUnderUse = value; }
		}

		public override void Setup( AvatarState owner, int itemId, string paramsKey)
		{
			base.Setup( owner, itemId, paramsKey);

			minionSpawner.owner = _bAS.Id;

			_maxNumberOfBots = ((BossGadgetParams_RepairBots)_parameters).maxNumberOfBots;
			// Keeps the spawner's own limit equal to the gadget's check, so both agree on when the
			// cap is reached.
			minionSpawner.maxMinionCount = _maxNumberOfBots;
		}

		public override void TriggerEffect()
		{
			base.TriggerEffect();

			minionSpawner.Activate(
				_bAS.player
				, false);
		}
	}
}
