/*
 * Boss gadget that handles a start command with x and z by spawning a healing totem at that point
 * at the boss's height. It refuses while CanBeUsed is false or while three or more totems exist.
 */
using UnityEngine;

namespace TalviNix
{
	public class BossGadgetEffect_HealTotem : BossGadgetEffect_Base
	{
		public Assets.PrefabAssetReference	actor;

		private		int						_maxNumberOfTotems		= 3;


		public override bool IsUnderUse
		{
			get {
				// The count is read from HealingTotemActor itself, not from this gadget, so it
				// covers every healing totem of that type.
				return base.IsUnderUse
					|| HealingTotemActor.HealingTotemCount >= _maxNumberOfTotems;
			}
			protected set { base.IsUnderUse = value; }
		}

		public override void Setup( AvatarState owner, int itemId, string paramsKey)
		{
			base.Setup( owner, itemId, paramsKey);
		}

		public override void EffectCommandHandler( AvatarItem.EffectCommandEventData data)
		{
			if( data.commandId == (int)GadgetActions.start)
			{
				if( !CanBeUsed || IsUnderUse)
					return;

				var dataParameters = data as AvatarItem.EffectParamsEventData;
				
				TriggerEffect();
				_SpawnHealingTotem( new Vector3( dataParameters.data[0], transform.position.y, dataParameters.data[1]));
			}
			else
				base.EffectCommandHandler( data);
		}

		protected void _SpawnHealingTotem( Vector3 pos)
		{
			GameManagers.Actors.Spawn( _ownerState.Id, actor.GetPrefab(), pos, transform.rotation);
		}
	}
}
