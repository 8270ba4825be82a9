/*
 * Drives the creeper minion's visuals: belly scale, the fire effect and animator parameters, and
 * it forwards animation events to the minion's logic. The belly size is an interpolation factor
 * that coroutines change and LateUpdate applies to the belly's scale every frame. While a fire
 * attack is on, belly filling is refused and a routine drains the belly over fireAttackTime, then
 * ends the attack itself. The animation events FireStart, LeapJump, LeapStomp and BiteHit call
 * into TargetObject, cast to CreeperMinion or SuperCreeperMinion.
 */
using UnityEngine;

namespace TalviNix
{
	public class CreeperMinionGeometry : CuteRabbitMinionGeometry
	{
		public GameFx stompFx;
		[Header("Belly")]
		[Space]
		public Transform bellyTransform;
		public Transform fireFxTransform;
		public float startingBellySize;
		public Vector3 bellyMinSize;
		public Vector3 bellyMaxSize;
		public AnimationCurve	growCurve;
		
		[Header("Fire attack")]
		[Space]
		public GameFxAssetReference fire;

		/// <summary>
		/// Factor between bellyMinSize and bellyMaxSize; Vector3.Lerp clamps it, so values outside
		/// 0..1 show as the nearest end size.
		/// </summary>
		float 		_bellySize;
		int 		_fireFxId;
		bool 		_fireAttack;
		Coroutine 	_bellyFillRoutine;
		Coroutine 	_bellyFireAttack;
		
		protected override void Awake()
		{
			base.Awake();
			_bellySize = startingBellySize;
			bellyTransform.transform.localScale = Vector3.Lerp(bellyMinSize, bellyMaxSize, _bellySize);
		}
		
		public void SetBellySize(float size, bool useRoutine)
		{
			// A running fill is stopped before the checks, so a call refused during a fire attack
			// or after death still cancels it.
			if (_bellyFillRoutine != null) StopCoroutine(_bellyFillRoutine);
			if (_fireAttack) return;
			if (_dead) return;

			// The routine eases toward the new size along growCurve; otherwise the value changes
			// at once and is shown on the next LateUpdate.
			if (useRoutine) _bellyFillRoutine = StartCoroutine(_BellyFillRoutine(size));
			else _bellySize = size;
		}

		public void TakeStun(bool stun)
		{
			if (_dead) return;
			// Being stunned cancels the fire attack, which stops the belly drain and the fire
			// effect.
			if (_fireAttack) EnableFireAttack(false);
			if (stun) minionAnimator.SetTrigger("StunStart");
		}

		public void EnableFireAttack(bool fireAttack)
		{
			if (_dead) return;
			// Any earlier drain routine is stopped, so turning the attack on again restarts the
			// drain from the current belly size.
			if (_bellyFireAttack != null) StopCoroutine(_bellyFireAttack);
			
			_fireAttack = fireAttack;
			minionAnimator.SetBool("FireAttack", fireAttack);
			
			if (fireAttack) _bellyFireAttack = StartCoroutine(_BellyFireRoutine());
			else GameManagers.Fx.Stop(FxTarget.Local, _fireFxId);
		}

		public void BeginLeap()
		{
			minionAnimator.SetTrigger("Leap");
		}

		public void BeginBite()
		{
			minionAnimator.SetTrigger("Bite");
			minionAnimator.SetBool("Chew", true);
		}
		
		public void EndBite()
		{
			minionAnimator.SetBool("Chew", false);
		}

		protected override void _OnAnimatorEvent(string eventName)
		{
			base._OnAnimatorEvent(eventName);
			
			switch (eventName)
			{
				case "FireStart":
					((CreeperMinion) TargetObject).OnAnimFireStart();
					// A zero reference plays nothing; the id returned by Play is kept so
					// EnableFireAttack(false) can stop this effect.
					if ((int) fire != 0)
						GameManagers.Fx.Play(FxTarget.Local,
											 (int) fire, 
											 GameFxManager.PlayFxData.c_Null,
											 out _fireFxId, 
											 fireFxTransform);
					break;
				
				case "LeapJump":
					((SuperCreeperMinion) TargetObject).OnAnimLeapJump();
					break;
				
				case "LeapStomp":
					stompFx.PlayFx();
					((SuperCreeperMinion) TargetObject).OnAnimLeapStomp();
					break;
				
				case "BiteHit":
					((SuperCreeperMinion) TargetObject).OnAnimBite();
					break;
			}
		}

		void LateUpdate()
		{
			bellyTransform.transform.localScale = Vector3.Lerp(bellyMinSize, bellyMaxSize, _bellySize);
		}

		System.Collections.IEnumerator _BellyFireRoutine()
		{
			yield return null;
			if (_bellyFillRoutine != null) StopCoroutine(_bellyFillRoutine);
			var creeperMinion = TargetObject as CreeperMinion;
			if (creeperMinion == null) yield break;
			
			var t = creeperMinion.CreeperParams.fireAttackTime;
			var curBellySize = _bellySize;
			// Linear drain from the starting size: with fireAttackTime 10 and size 0.8, after 5 s
			// the size is 0.4; the last step can push t below zero, and Lerp clamps that to the
			// minimum size.
			while (t > 0)
			{
				yield return new WaitForEndOfFrame();
				t -= Time.deltaTime;
				_bellySize = curBellySize * t / creeperMinion.CreeperParams.fireAttackTime;
			}
			EnableFireAttack(false);
		}
		
		System.Collections.IEnumerator _BellyFillRoutine(float fillToSize)
		{
			var curBellySize = _bellySize;
			var t = 0.0f;
			// Runs for the time of growCurve's last key, so the curve needs at least one key; a
			// last key at 0.5 s gives a fill of about half a second.
			while (t < growCurve[growCurve.length - 1].time)
			{
				_bellySize = Mathf.Lerp(curBellySize, fillToSize, growCurve.Evaluate(t));
				t += Time.deltaTime;
				yield return null;
			}
		}
	}
}
