/*
 * Boss-like creeper variant that routes its leap, bite and collision changes through control
 * events and spawns heal beetles once it starts as master. The public Begin, End and Toggle
 * methods only raise events on _controlEventsChannel. _OnControlEvent, after the base handler,
 * turns them into geometry animation calls or collision switching. Animation callbacks from the
 * geometry are passed to SuperCreeperMinionAttack only on the master.
 */
using System;
using TalviNix.Utils;
using UnityEngine;
using Random = UnityEngine.Random;


namespace TalviNix
{
	public class SuperCreeperMinion : CreeperMinion, IBosslikeMinion
	{
		public const int e_leapStart		= 9;
		public const int e_toggleCollision	= 10;
		public const int e_consumeBeetle	= 11;

		public Rigidbody minionRigidBody;
		public GameObject collisionRoot;
		public MinionSpawner beetleSpawner;

		public Action<float> OnHpRatioChanged { get; set; }

		public override void OnStartMaster()
		{
			base.OnStartMaster();
			StartCoroutine(_BeetleSpawningRoutine());
		}
		
		protected override void _OnControlEvent(int eventId, IEventData data)
		{
			base._OnControlEvent(eventId, data);
			
			switch (eventId)
			{
				case e_hitPoints:
					// Listeners receive the current hit points divided by the configured hit
					// points.
					OnHpRatioChanged?.Invoke(_hitPoints / Parameters.hitpoints);
					break;
				
				case e_leapStart:
					((CreeperMinionGeometry) Geometry).BeginLeap();
					break;
				
				case e_toggleCollision:
					// Enabling or disabling collisionRoot follows the event's bool; the attack
					// turns it off at the leap jump and back on at the stomp.
					collisionRoot.gameObject.SetActive(((BoolEventData) data).value);
					break;
				
				case e_consumeBeetle:
					// True starts the bite animation with chewing; false only stops chewing.
					if (((BoolEventData)data).value)
						((CreeperMinionGeometry) Geometry).BeginBite();
					else ((CreeperMinionGeometry) Geometry).EndBite();
					break;
			}
		}

		/// <summary>
		/// Parameters must be SuperCreeperMinionParameters. After one cooldown the spawner is
		/// activated every cooldown while hit points stay above zero; with a cooldown of 4 that is
		/// at 4, 8, 12 s and so on.
		/// </summary>
		System.Collections.IEnumerator _BeetleSpawningRoutine()
		{
			var _params = Parameters as SuperCreeperMinionParameters;
			beetleSpawner.minionCount = _params.healBeetleSpawnCount;
			beetleSpawner.maxMinionCount = _params.healBeetleMaxCount;
			
			yield return new WaitForSeconds(_params.healBeetleSpawnCooldown);
			
			while (_hitPoints > 0)
			{
				beetleSpawner.Activate(null);
				yield return new WaitForSeconds(_params.healBeetleSpawnCooldown);
			}

			yield return null;
		}

		public void BeginLeapStart()
		{
			_controlEventsChannel.TriggerEvent(e_leapStart);
		}
		
		public void BeginConsumeBeetle()
		{
			_controlEventsChannel.TriggerEvent(e_consumeBeetle, BoolEventData.c_True);
		}
		
		public void EndConsumeBeetle()
		{
			_controlEventsChannel.TriggerEvent(e_consumeBeetle, BoolEventData.c_False);
		}

		public void ToggleCollision(bool activated)
		{
			_controlEventsChannel.TriggerEvent(e_toggleCollision, activated ? BoolEventData.c_True : BoolEventData.c_False);
		}
		
		public void OnAnimLeapStomp()
		{
			// On other copies the call is ignored, so attack logic runs only on the master.
			if (!isMaster) return;
			((SuperCreeperMinionAttack) MinionAttack).OnAnimLeapStomp();
		}

		public void OnAnimLeapJump()
		{
			if (!isMaster) return;
			((SuperCreeperMinionAttack) MinionAttack).OnAnimLeapJump();
		}
		
		public void OnAnimBite()
		{
			if (!isMaster) return;
			((SuperCreeperMinionAttack) MinionAttack).OnAnimBite();
		}
	}
}
