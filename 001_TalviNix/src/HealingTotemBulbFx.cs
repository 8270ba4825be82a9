/*
 * Flies a healing bulb toward a target entity, optionally spawns a heal-numbers effect when it
 * arrives, then lingers for the trail's length before deactivating. A coroutine sequences the
 * phases, and availability to the pool stays off until arrival.
 */
using System.Collections;
using TalviNix.Gameplay;
using UnityEngine;

namespace TalviNix
{
	public class HealingTotemBulbFx : GameFx
	{
		[Header("Movement params")]
		public float endBufferZone = 2f;
		public float fallbackVelocity = 10f;

		public TrailRenderer trail;
		public PositionWobbleAction wobble;

		private bool _playNumbersFx;
		private bool _destinationReached;

		private Coroutine _fxRoutine;
		private GameFxManager.PlayFxData _baseHealNumbersFxData;
		private Vector3[] _motionData = new Vector3[1];
		private HomingToEntityMotion _motion;

		private void Awake()
		{
			_motion = GetComponent<HomingToEntityMotion>();
			_baseHealNumbersFxData = new GameFxManager.PlayFxData(EntityId.Invalid, null);
		}

		/// <summary>
		/// The pool can't reuse the bulb while it is still in flight toward its target.
		/// </summary>
		public override bool IsAvailable()
		{
			return base.IsAvailable() && _destinationReached;
		}

		/// <summary>
		/// Returns false without activating anything when the request or its data array is null.
		/// </summary>
		public override bool PlayFx(GameFxManager.PlayFxData fxData)
		{
			if (fxData != null && fxData.data != null)
			{
				gameObject.SetActive(true);

				if (fxData.data.Length > 0)
					transform.position = fxData.data[0];

				// The target id and fallback velocity are passed to the homing motion packed into
				// the x and y of one Vector3.
				if (fxData.targetId > 0)
				{
					_motionData[0] = new Vector3(fxData.targetId, fallbackVelocity);
					_motion.Setup(_motionData);
					_motion.Play();
				}

				// The numbers effect reuses one cached request, owned by the target entity,
				// carrying the heal amount.
				if (fxData.dmgData != null)
				{
					_baseHealNumbersFxData.owner = new EntityId((uint)fxData.targetId);
					_baseHealNumbersFxData.dmgData = fxData.dmgData;
					_baseHealNumbersFxData.targetId = (int)_baseHealNumbersFxData.owner.Value;
					_playNumbersFx = true;
				}
				else
				{
					_playNumbersFx = false;
				}

				if (particleSys)
					particleSys.Play(true);

				if (fxLight)
					fxLight.enabled = true;

				PlaySound();

				// Restarts the sequence if the bulb is played again while still running.
				if (_fxRoutine != null)
					StopCoroutine(_fxRoutine);

				_fxRoutine = StartCoroutine(_FxRoutine());
				return true;
			}

			return false;
		}

		protected void PlayNumbersFx()
		{
			int numbersFxId;
			GameManagers.Fx.Play(FxTarget.Local, (int)GameManagers.Fx.damageNumbers, _baseHealNumbersFxData, out numbersFxId);
		}

		/// <summary>
		/// Stops the coroutine, motion and wobble and deactivates the object before calling the
		/// base stop.
		/// </summary>
		public override bool StopFx(GameFxManager.StopFxData fxData = null)
		{
			if (_fxRoutine != null)
				StopCoroutine(_fxRoutine);

			_motion.Stop();
			wobble.Stop();
			gameObject.SetActive(false);
			return base.StopFx(fxData);
		}

		private IEnumerator _FxRoutine()
		{
			wobble.Run();

			trail.Clear();

			// Compared against squared distance to avoid a square root; with endBufferZone 2 the
			// bulb counts as arrived within 4 squared units.
			float _endBufferZoneSquared = endBufferZone * endBufferZone;
			_destinationReached = false;

			while (_motion.GetSquareDistanceToTarget > _endBufferZoneSquared)
			{
				yield return null;
			}

			if (_playNumbersFx)
			{
				PlayNumbersFx();
			}

			_destinationReached = true;

			// Waits one trail lifetime so the trail can fade before StopFx hides the object.
			yield return new WaitForSeconds(trail.time);

			StopFx();
		}
	}
}
