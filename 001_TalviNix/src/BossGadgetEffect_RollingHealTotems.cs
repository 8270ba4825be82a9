/*
 * Boss gadget for rolling heal bulbs: triggering only sends r_start, and each c_spawnBulb command
 * with x, y and z spawns one bulb actor at that point. The bulb's rotation is blended between
 * facing straight outward from the boss and facing along the boss's closest face axis. The blend
 * amount comes from a curve evaluated at the spawn height. Live bulbs are kept in a set that each
 * bulb's OnDeath removes it from, and any live bulb marks the gadget as under use.
 */
using UnityEngine;
using System.Collections.Generic;

namespace TalviNix
{
	public class BossGadgetEffect_RollingHealTotems : BossGadgetEffect_Base
	{
		public Assets.PrefabAssetReference	actor;
		public const ushort					c_spawnBulb				= 10;

		private BossGeometry_Dice			_diceGeo;
		private HashSet<RollingHealTotemActor>		_healBulbs				= new HashSet<RollingHealTotemActor>();

		public override bool IsUnderUse
		{
			get {
				return base.IsUnderUse || _healBulbs.Count > 0;
			}
			protected set { base.IsUnderUse = value; }
		}

		public override void Setup( AvatarState owner, int itemId, string paramsKey)
		{
			base.Setup( owner, itemId, paramsKey);

			_healBulbs = new HashSet<RollingHealTotemActor>();
			_diceGeo = owner.avatar.Geometry as BossGeometry_Dice;
		}

		public override void TriggerEffect()
		{
			base.TriggerEffect();

			SendEffectEvent( (int)GadgetActions.r_start, BoolEventData.c_False);
		}

		public override void EffectCommandHandler(AvatarItem.EffectCommandEventData data)
		{
			base.EffectCommandHandler(data);

			if( data.commandId == c_spawnBulb)
			{
				var dataParameters = data as AvatarItem.EffectParamsEventData;
				var pos = new Vector3( dataParameters.data[0], dataParameters.data[1], dataParameters.data[2]);
				_SpawnBulb( pos);

				return;
			}
			else if( data.commandId == (int)GadgetActions.refresh)
			{
				SendEffectEvent( (int)GadgetActions.r_refresh);
			}
		}

		private void _SpawnBulb( Vector3 bulbSpawnPos)
		{
			var bulbLookDir = bulbSpawnPos - transform.position;

			var bulbNormalRot = Quaternion.LookRotation( bulbLookDir.WithY(0), Vector3.up);
			var bulbWarpRot = FindFaceRotation(bulbSpawnPos);
			var rotCurveValue = (_config as BossGadgetParams_RollingHealTotems).faceSpreadCurve.Evaluate(bulbSpawnPos.y);
			// A curve value of 0 keeps the outward facing, 1 uses the face axis, and 0.5 lands
			// halfway between them.
			var bulbRot = Quaternion.Lerp(bulbNormalRot, bulbWarpRot, rotCurveValue);

			var bulb = GameManagers.Actors.Spawn( _bAS.Id, actor.GetPrefab(), bulbSpawnPos, bulbRot).GetComponent<RollingHealTotemActor>();
			bulb.OnDeath += _OnBulbExpire;

			_healBulbs.Add(bulb);
		}

		protected Quaternion FindFaceRotation(Vector3 position)
		{
			var normalLookDir = (position - transform.position).WithY(0).normalized;
			var currFaceDiff = VectorMath.V3DeltaSqrMagnitude( transform.forward, normalLookDir);
			var resultFaceDiff = currFaceDiff;
			var resultFaceForward = transform.forward;

			// Back replaces forward whenever forward's difference exceeds 1, without comparing the
			// two.
			if (currFaceDiff > 1f)
			{
				resultFaceDiff = VectorMath.V3DeltaSqrMagnitude( -transform.forward, normalLookDir);
				resultFaceForward = -transform.forward;
			}

			currFaceDiff = VectorMath.V3DeltaSqrMagnitude( transform.right, normalLookDir);
			// Left is tried only when right's difference exceeds 1. A side axis wins only with a
			// strictly smaller difference, so ties keep forward or back.
			if (currFaceDiff > 1f)
			{
				currFaceDiff = VectorMath.V3DeltaSqrMagnitude( -transform.right, normalLookDir);
				if (currFaceDiff < resultFaceDiff)
				{
					resultFaceForward = -transform.right;
					resultFaceDiff = currFaceDiff;
				}
			}
			else
			{
				if (currFaceDiff < resultFaceDiff)
				{
					resultFaceForward = transform.right;
					resultFaceDiff = currFaceDiff;
				}
			}

			return Quaternion.LookRotation(resultFaceForward, Vector3.up);
		}

		private void _OnBulbExpire( RollingHealTotemActor bulb)
		{
			_healBulbs.Remove( bulb);
		}
	}
}
