/*
 * Boss gadget that spawns a heal totem actor at the boss and sets it to follow a target from the
 * enemy affiliation's collection. The chosen target is the one nearest, on the XZ plane, to the
 * boss's TargetPosition. Live totems are tracked in a set that shrinks through each totem's
 * onDeath callback, and a full set blocks use.
 */
using UnityEngine;
using System.Collections.Generic;
using TalviNix.Utils;

namespace TalviNix
{
	public class BossGadgetEffect_HealDrop : BossGadgetEffect_Base
	{
		[Header("References")]
		public Assets.PrefabAssetReference	dropActor;

		[Header("Targeting")]
		[EnumFlags]
		public	TargetAffiliation					enemyAffiliation;

		private	BossGadgetParams_HealDrop			_cfg;
		private	TargetManager.AttackTargetsCollection	_targets;
		private HashSet<WarhogHealTotemActor>		_drops							= new HashSet<WarhogHealTotemActor>();

		public override bool CanBeUsed {
			get {
				return base.CanBeUsed
					&& _drops.Count < _cfg.maxNumberOfTotems;
			}
		}

		public override bool IsUnderUse
		{
			get {
				return base.IsUnderUse
					|| _drops.Count >= _cfg.maxNumberOfTotems;
			}
			protected set { base.IsUnderUse = value; }
		}

		public override void Setup(AvatarState owner, int itemId, string paramsKey)
		{
			base.Setup( owner, itemId, paramsKey);

			_cfg = _config as BossGadgetParams_HealDrop;
			_targets = GameManagers.Targeting.GetTargetCollection( enemyAffiliation);
		}

		public override void TriggerEffect()
		{
			base.TriggerEffect();
			
			SendEffectEvent( (int)GadgetActions.r_start, BoolEventData.c_False);

			// Spawm
			var drop = GameManagers.Actors.Spawn( _bAS.Id, dropActor.GetPrefab(), transform.position, transform.rotation).GetComponent<WarhogHealTotemActor>();

			// Receives null when the target collection is empty.
			drop.SetTargetFollow( _FindAppropiateTarget());
			// Without this handler, dead totems would stay counted and keep the gadget blocked at
			// the cap.
			drop.onDeath += _OnTotemDeath;
			_drops.Add(drop);
		}

		private void _OnTotemDeath( WarhogHealTotemActor totem)
		{
			_drops.Remove(totem);
		}

		private AttackTarget _FindAppropiateTarget()
		{						
			AttackTarget target = null;
			float dist = float.MaxValue;
					
			for (int i = _targets.Count - 1; i >= 0; i-- )
			{
				var t = _targets[i];
				float tdist = VectorMath.V3DeltaSqrMagnitudeXZ(t.transform.position, _bAS.TargetPosition);

				// Because the loop runs backward and uses <=, equal distances resolve to the
				// lowest index.
				if (tdist <= dist)
				{
					target = t;
					dist = tdist;
				}
			}
			return target;
		}
	}
}
