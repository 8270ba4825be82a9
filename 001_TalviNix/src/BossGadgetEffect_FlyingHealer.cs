/*
 * Boss gadget that handles a start command carrying x and z by spawning a flying actor through its
 * minion spawner. The actor appears at that spot at the boss's height, facing back toward the
 * boss, and the spawner's minion count caps it at _maxNumberOfMinions.
 */
using UnityEngine;

namespace TalviNix
{
	public class BossGadgetEffect_FlyingHealer : BossGadgetEffect_Base
	{
		[Header("References")]
		public	BaseMinionSpawner					minionSpawner;
		public	Assets.PrefabAssetReference			flyActor;

		private	int									_maxNumberOfMinions			= 1;
		private	int									_maxNumberOfSpawningMinions	= 1;

		public override bool IsUnderUse
		{
			get {
				return base.IsUnderUse
					|| minionSpawner.GetMinionCount() >= _maxNumberOfMinions;
			}
			protected set { base.IsUnderUse = value; }
		}

		public override void Setup( AvatarState owner, int itemId, string paramsKey)
		{
			base.Setup( owner, itemId, paramsKey);

			minionSpawner.owner = _bAS.Id;
		}

		public override void EffectCommandHandler( AvatarItem.EffectCommandEventData data)
		{
			// Start commands are handled here without the base handler; every other command goes
			// to the base.
			if( data.commandId == (int)GadgetActions.start)
			{
				if( !CanBeUsed || IsUnderUse)
					return;

				var dataParameters = data as AvatarItem.EffectParamsEventData;

				TriggerEffect();
				// Start commands are expected as EffectParamsEventData, with data[0] as x and
				// data[1] as z.
				_SpawnMinion( new Vector3( dataParameters.data[0], transform.position.y, dataParameters.data[1]));
			}
			else
				base.EffectCommandHandler( data);
		}

		protected void _SpawnMinion( Vector3 pos)
		{
			minionSpawner.AddMinion( flyActor.GetPrefab(), pos, Quaternion.LookRotation( transform.position - pos, Vector3.up));
		}
	}
}
