/*
 * Boss-activatable UFO that aims a gun at a target and fires paired bullets. The master loads its
 * config, listens to the alien's damage receiver and streams the gun's yaw as control events.
 * _OnControlEvent applies that and the other event ids to the alien geometry. Once the match is in
 * PLAY, a routine turns the gun toward _target every frame. With selfActivate, the UFO loops
 * through resting, vulnerable until hit, annoyed and shooting; Play instead targets the nearest
 * living hero and goes straight to annoyed.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace TalviNix
{
	public class UfoAlienActor : Actor, IBossActivable
	{
		[Header("UFO Alien")]
		public TalviNix.Assets.DataAssetReference parameters;

		public DamageReceiver alienDmgReceiver;

		[Header("UFO Gun")]
		public Transform gun;
		public Transform bulletSpawn1;
		public Transform bulletSpawn2;
		public GameFxAssetReference bullet;
		public GameFxAssetReference bulletHit;
		public ObjectPool bulletPool;

		[Range(0, 0.5f)]
		public float gunUpdateRate = 0.1f;

		UfoAlienGeometry _alienGeometry;

		UfoAlienParameters _config;
		Transform _target;
		/// <summary>
		/// Reused for every gun rotation event instead of a new allocation.
		/// </summary>
		FloatEventData _gunRotEventData = new FloatEventData(0);
		
		public bool selfActivate;

		#region Events ID
		public const int e_gunRotation = 10;
		public const int e_vulnerability = 11;
		public const int e_annoyed = 12;
		public const int e_shoot = 13;
		public const int e_rest = 14;
		protected const int e_mapRim = 15;
		#endregion

		#region Actor
		protected override void Awake()
		{
			base.Awake();
		}

		public override void OnStartMaster()
		{
			base.OnStartMaster();

			_config = MatchMode.Parameters.GetHazard(parameters.name) as UfoAlienParameters;

			alienDmgReceiver.OnDamageReceivedCallback += OnDamageReceived;

			StartCoroutine(GunUpdateRoutine());
		}

		protected override void OnMatchStateChange(MatchManager.State state)
		{
			base.OnMatchStateChange(state);

			if (state == MatchManager.State.PLAY)
				StartBrain();
		}

		protected override void OnGeometryAcquired(ActorGeometry geometry)
		{
			base.OnGeometryAcquired(geometry);
			_alienGeometry = (UfoAlienGeometry)geometry;
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			alienDmgReceiver.OnDamageReceivedCallback -= OnDamageReceived;
		}

		public override void OnStartSlave()
		{
			base.OnStartSlave();
			// Non-master copies disable the receiver, so only the master handles hits.
			if (!isMaster)
			{
				alienDmgReceiver.enabled = false;
			}
		}

		/// <summary>
		/// Every hit goes to GeometryDamageReceived and returns zero damage; the first attacker
		/// with a game object becomes the target, which ends the vulnerable wait in
		/// _RestingRoutine.
		/// </summary>
		float OnDamageReceived(EntityId attackerId, float damage, DamageType type, HeroRageLevel rageLevel = HeroRageLevel.None)
		{
			GeometryDamageReceived(EntityId.Invalid);

			if (_target == null && attackerId != EntityId.Invalid)
			{
				var go = attackerId.GameObject;
				if (go)
					_target = go.transform;
			}

			return 0;
		}
		#endregion

		IEnumerator GunUpdateRoutine()
		{
			Quaternion lastGunRot = gun.rotation;
			float lastGunUpdateTime = Time.time;
			while (true)
			{
				var gunRot = gun.rotation;
				// Sends only when the rotation changed and more than gunUpdateRate seconds have
				// passed: at 0.1 that is at most about ten events a second, and a still gun sends
				// none.
				if (gunRot != lastGunRot && Time.time - lastGunUpdateTime > gunUpdateRate)
				{
					lastGunUpdateTime = Time.time;

					lastGunRot = gun.rotation;
					_gunRotEventData.value = gunRot.eulerAngles.y;

					_controlEventsChannel.TriggerEvent(e_gunRotation, _gunRotEventData);
				}

				yield return null;
			}
		}

		void StartBrain()
		{
			if(selfActivate)
				StartCoroutine(_RestingRoutine());
			StartCoroutine(_FollowTargetRoutine());
		}

		/// <summary>
		/// Rests for restDuration, then turns vulnerable and clears the target, so only a new hit
		/// ends the wait.
		/// </summary>
		IEnumerator _RestingRoutine()
		{
			yield return new WaitForSeconds(_config.restDuration);

			alienDmgReceiver.gameObject.SetActive(true);
			_controlEventsChannel.TriggerEvent(e_vulnerability, BoolEventData.c_True);
			
			_target = null;
			yield return new WaitWhile(() => _target == null);

			alienDmgReceiver.gameObject.SetActive(false);
			_controlEventsChannel.TriggerEvent(e_vulnerability, BoolEventData.c_False);

			StartCoroutine(_AnnoyedRoutine());
		}

		IEnumerator _AnnoyedRoutine()
		{
			_controlEventsChannel.TriggerEvent(e_annoyed);

			yield return new WaitForSeconds(_config.annoyedTime);

			StartCoroutine(_ShootingRoutine());
		}

		IEnumerator _ShootingRoutine()
		{
			// Example: shootEvery 1 and bulletsOffset 0.2 fire from the first spawn, fire the
			// second 0.2 seconds later, then wait 0.8, so pairs leave one second apart; with
			// bullets 3 that is six projectiles.
			for (int i = 0; i < _config.bullets; i++)
			{
				_controlEventsChannel.TriggerEvent(e_shoot);

				var projectile = bulletPool.Get<Projectile>();
				projectile.DamageTrigger.damage = (int)_config.damage;
				projectile.DamageTrigger.Owner = Id;
				// Each pooled projectile gets the config damage truncated to an int, with this
				// actor as its damage owner.
				projectile.Play(null, new Vector3[] { bulletSpawn1.position, bulletSpawn1.forward * _config.bulletSpeed }, null, bullet, bulletHit, null);
				yield return new WaitForSeconds(_config.bulletsOffset);
				Projectile projectile2 = bulletPool.Get<Projectile>();
				projectile2.DamageTrigger.damage = (int)_config.damage;
				projectile2.DamageTrigger.Owner = Id;
				projectile2.Play(null, new Vector3[] { bulletSpawn2.position, bulletSpawn1.forward * _config.bulletSpeed }, null, bullet, bulletHit, null);
				yield return new WaitForSeconds(_config.shootEvery - _config.bulletsOffset);
			}

			// Self-activating UFOs loop back to resting; otherwise clearing the target makes
			// IsReadyToUse true for the next boss activation.
			if(selfActivate)
				StartCoroutine(_RestingRoutine());
			else
				_target = null;

			_controlEventsChannel.TriggerEvent(e_mapRim, BoolEventData.c_False);
		}

		IEnumerator _FollowTargetRoutine()
		{
			while (true)
			{
				if (_target != null)
				{
					// Turns at most gunTurnSpeed degrees per second toward the target, which is
					// held at the gun's height so only yaw changes.
					gun.rotation = Quaternion.RotateTowards(
						gun.rotation,
						Quaternion.LookRotation(_target.position.WithY(gun.position.y) - gun.position),
						_config.gunTurnSpeed * Time.deltaTime);
				}

				yield return null;
			}
		}

		#region Animation Events
		/// <summary>
		/// Maps each event id to its geometry effect: gun yaw, vulnerability, annoyed animation,
		/// shot and map rim.
		/// </summary>
		protected override void _OnControlEvent(int eventId, IEventData data)
		{
			base._OnControlEvent(eventId, data);

			switch (eventId)
			{
				case e_mapRim:
					if(Geometry != null)
						(Geometry as HazardGeometry).ShowMapRim = (data as BoolEventData).value;
					break;
				case e_gunRotation:
					_GunRotation((data as FloatEventData).value);
					break;
				case e_vulnerability:
					_Vulnerability((data as BoolEventData).value);
					break;
				case e_annoyed:
					_Annoyed();
					break;
				case e_shoot:
					_Shoot();
					break;
			}
		}

		void _Vulnerability(bool vulnerable)
		{
			_alienGeometry.Vulnerability(vulnerable);
		}
		void _GunRotation(float yRot)
		{
			_alienGeometry.UpdateGunRotation(yRot);
		}
		void _Annoyed()
		{
			_alienGeometry.PlayAnnoyedAnimation();
		}
		void _Shoot()
		{
			_alienGeometry.Shoot();
		}
		#endregion

		#region IBossActivable Implementation
		public void Play()
		{
			_controlEventsChannel.TriggerEvent(e_mapRim, BoolEventData.c_True);

			// Example: heroes at squared distances 50 (dead), 30 (alive) and 20 (alive) yield the
			// 20 one, since the baseline becomes 30 at the first living hero.
			PlayerEntity player = null;
			float closerDistance = 0;
			// Distance is compared squared to avoid roots; the first living hero's distance is the
			// baseline.
			for (int i = 0; i < PlayerEntity.allHeroPlayers.Count; i++)
			{
				if (player == null)
				{
					closerDistance = Vector3.SqrMagnitude(transform.position - PlayerEntity.allHeroPlayers[i].transform.position);
					if (PlayerEntity.allHeroPlayers[i].AvatarState.CurrentState == AvatarState.State.Alive)
						player = PlayerEntity.allHeroPlayers[i];
				}
				else if (PlayerEntity.allHeroPlayers[i].AvatarState.CurrentState == AvatarState.State.Alive &&
					Vector3.SqrMagnitude(transform.position - PlayerEntity.allHeroPlayers[i].transform.position) < closerDistance)
				{
					player = PlayerEntity.allHeroPlayers[i];
					closerDistance = Vector3.SqrMagnitude(transform.position - player.transform.position);
				}
			}
			// With no living hero, a random hero is picked whatever its state; the integer
			// Random.Range excludes its upper bound.
			if (player == null)
			{
				player = PlayerEntity.allHeroPlayers[UnityEngine.Random.Range(0, PlayerEntity.allHeroPlayers.Count)];
			}
			if (player != null)
			{
				_target = player.transform;
				StartCoroutine(_AnnoyedRoutine());
			}
		}


		/// <summary>
		/// Stops every coroutine on this actor, including the gun update and follow routines, and
		/// leaves _target as it is.
		/// </summary>
		public void Stop()
		{
			StopAllCoroutines();
		}

		public float GetBossCooldown()
		{
			return _config.bossActivationCooldown;
		}

		public bool IsReadyToUse()
		{
			return _target == null;
		}
		#endregion
	}
}
