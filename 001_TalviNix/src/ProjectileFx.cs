/*
 * Pooled projectile effect. A motion component positions it from the play data, and a coroutine
 * runs its lifecycle: play, wait for stop, fade trails and particles, then deactivate. PlayFx
 * marks it busy and starts the coroutine, and StopFx sets a flag that the coroutine is waiting on.
 * It becomes available again only when the coroutine finishes and no particles are alive. Owner
 * colors and a custom projectile model can come from the owning player.
 */
using System.Collections;
using UnityEngine;

namespace TalviNix
{
	public class ProjectileFx : MonoBehaviour, IGameFx, IPoolable
	{
		[Header("Parameters")]
		public float extraAliveTime = 2f;
		public bool clearFxStop = true;
		public bool truePositionFxStop = true;
		public bool hasOwnersColors = true;

		[Header("References")]
		public GameObject bulletObject;
		public TrailRenderer[] trails;
		public ParticleSystem particleSys;
		public SimpleRotate rotate;
		public GameObject secondaryFx;
		public bool hasGeometryProvidedModel;
		public bool clearGeometryOnStop;

		protected MotionBehaviour _motion;

		/// <summary>
		/// False from PlayFx until _FxRoutine finishes; IsAvailable and StopFx both check it.
		/// </summary>
		protected bool _available = true;
		/// <summary>
		/// Set by StopFx to release the coroutine's wait, then reset by the coroutine.
		/// </summary>
		protected bool _stop;
		private bool _playerProjectile;
		private bool _extraTime;
		protected TalviNix.Utils.IColorable _particleFxColorable;
		private Coroutine _playRoutine;
		private IGameFx _secondaryFx;

		/// <summary>
		/// Returns -1 for every instance.
		/// </summary>
		public float AliveTimeOverride { get { return -1; } }

		void Awake()
		{
			_motion = GetComponent<MotionBehaviour>();

			if (particleSys != null)
				_particleFxColorable = particleSys.GetComponent<TalviNix.Utils.IColorable>();

			if (secondaryFx != null)
				_secondaryFx = secondaryFx.GetComponent<IGameFx>();
		}

		/// <summary>
		/// Trails are disabled and particles cleared first so a reused instance starts fresh. A
		/// failed motion setup returns false, which keeps the instance untracked.
		/// </summary>
		public virtual bool PlayFx(GameFxManager.PlayFxData fxData)
		{
			if (trails.Length > 0)
			{
				for (int i = 0; i < trails.Length; i++)
				{
					trails[i].enabled = false;
					trails[i].Clear();
				}

			}
			_extraTime = false;

			if (particleSys)
				particleSys.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);

			if (fxData != null && fxData.data != null && !_motion.Setup(fxData.data))
			{
				Debug.LogError("Motion setup failed! " + gameObject.name);
				return false;
			}

			gameObject.SetActive(true);
			_OnPlay(fxData);
			_available = false;
			if (_playRoutine != null)
				StopCoroutine(_playRoutine);

			_playRoutine = StartCoroutine(_FxRoutine());

			PlayerEntity basePlayer = null;

			if (bulletObject)
				bulletObject.SetActive(true);

			if (fxData != null && (hasOwnersColors || hasGeometryProvidedModel))
			{
				if (basePlayer == null)
					basePlayer = PlayerEntity.GetPlayerEntity(fxData.owner);

				// Without a player entity for the owner the projectile still plays, but without
				// owner colors or a custom model.
				if (basePlayer == null)
					return true;

				if (hasOwnersColors && fxData.owner != EntityId.Invalid)
				{
					for (int i = 0; i < trails.Length; i++)
						trails[i].SetColor(basePlayer.character.RoomPlayer.Description.color);

					if (_particleFxColorable != null)
						_particleFxColorable.ColorableColor = basePlayer.character.RoomPlayer.Description.color;
				}

				if (hasGeometryProvidedModel)
				{
					// Destroy takes effect at the end of the frame, so the old object's parent is
					// still readable for the Instantiate below.
					Destroy(bulletObject);

					bulletObject = Instantiate(basePlayer.AvatarState.avatar.Geometry.CustomProjectile, bulletObject.transform.parent);
					bulletObject.SetActive(true);
					bulletObject.transform.Defaults(true, true, false);
					_playerProjectile = true;
				}

				return true;
			}

			return true;
		}

		public virtual bool StopFx(GameFxManager.StopFxData fxData)
		{
			// Stopping an idle instance does nothing.
			if (!_available)
			{
				_OnStop(fxData);
				_motion.Stop();
				_stop = true;

				if (fxData != null && fxData.data.Length > 0)
				{
					// A stop point with y below -600 gets extra alive time and is moved up by
					// 1000, so y = -995 places the projectile at y = 5.
					if (fxData.data[0].y < -600)
					{
						_extraTime = true;

						if (truePositionFxStop)
							transform.position = fxData.data[0].WithY(fxData.data[0].y + 1000);
                    }
					else
					{
						_extraTime = false;

						if (truePositionFxStop)
							transform.position = fxData.data[0];
					}
				}

				if (clearGeometryOnStop && bulletObject != null)
					bulletObject.SetActive(false);
			}

			return true;
		}

		public virtual bool Command(GameFxManager.CommandFxData id)
		{ return true; }

		bool IPoolable.IsAvailable()
		{
			if (particleSys && particleSys.IsAlive(true))
				return false;

			return _available;
		}

		/// <summary>
		/// Trails are cleared and re-enabled only after the first motion update, so they begin from
		/// the projectile's new position.
		/// </summary>
		protected virtual IEnumerator _FxRoutine()
		{
			_motion.Play();

			yield return _motion.WaitForMotionUpdate();

			if (trails.Length > 0)
			{
				for (int i = 0; i < trails.Length; i++)
				{
					trails[i].Clear();
					trails[i].enabled = true;
				}

			}

			if (particleSys)
				particleSys.Play(true);
			
            yield return new WaitWhile(() => _stop == false);
            _stop = false;

			if (particleSys)
				particleSys.Stop(true, clearFxStop ? ParticleSystemStopBehavior.StopEmittingAndClear : ParticleSystemStopBehavior.StopEmitting);

			if (rotate != null)
				rotate.RotateEnabled = false;

			// Holds the object active for the first trail's lifetime plus 0.01 s so trails can
			// fade, and adds extraAliveTime when StopFx asked for it.
			if (trails.Length > 0)
				yield return new WaitForSeconds(trails[0].time + 0.01f);

			if (_extraTime)
				yield return new WaitForSeconds(extraAliveTime);

			gameObject.SetActive(false);
			_available = true;
		}

		protected virtual void _OnPlay(GameFxManager.PlayFxData fxData)
		{
			if (_secondaryFx != null)
				_secondaryFx.PlayFx(null);
		}

		protected virtual void _OnStop(GameFxManager.StopFxData fxData)
		{
			if (rotate != null)
				rotate.RotateEnabled = false;

			if (_secondaryFx != null)
				_secondaryFx.StopFx(null);
		}
	}
}
