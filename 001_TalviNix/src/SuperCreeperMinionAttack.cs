/*
 * Combat logic for the boss creeper: on top of the base creeper attack it adds a leap that lands
 * with a stomp, chasing and biting heal beetles at low health, and a fire attack that sprays
 * bullets. Run is a priority chain: wait for the match to play, let a leap finish, chase a beetle,
 * or else count down leap patience and fall through to base behaviour. Coroutines set the
 * _leaping, _biting and _fireAttacking flags that Run reads, and animation callbacks for jump,
 * stomp and bite move them along. Every damage source shares _OnDamageEvent for hit effects.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace TalviNix
{
	public class SuperCreeperMinionAttack : CreeperMinionAttack
	{
		public DamageArea 			damageAreaPrefab;
		public AnimationCurve 		leapMovementCurve;
		public ObjectPool 			bulletPool;
		public Transform 			firePoint;
		public GameFxAssetReference bullet;
		public GameFxAssetReference bulletHit;
		public GameFxAssetReference hit;

		bool 						_leaping;
		bool 						_biting;
		/// <summary>
		/// Seconds left before a leap is forced; each leap draws a new value between the min and
		/// max patience.
		/// </summary>
		float 						_leapAttackPatience = 1;
		SuperCreeperMinionParameters 	_superCreeperParam;
		SuperCreeperMinion 		_superCreeperMinion;
		DamageArea 					_dmgArea;
		Coroutine 					_stompDamageRoutine;
		Coroutine 					_leapRoutine;
		Coroutine 					_biteRoutine;
		float 						_leapToTargetMinRangeSq;
		bool 						_leapStarted;
		HealBeetleMinion 			_beetleToChase;
		float						_currentChewChance;
		bool 						_readyToFight;
		GameFxManager.PlayFxData 	_hitFxData;

		
		protected override void Start()
		{
			base.Start();

			_superCreeperParam = Params as SuperCreeperMinionParameters;
			_superCreeperMinion = _minion as SuperCreeperMinion;
			// One stomp area is created here and reused by every stomp.
			_dmgArea = Instantiate(damageAreaPrefab);
			_dmgArea.damage = (int)_superCreeperParam.stompDamage;
			_dmgArea.DamageEvent += _OnDamageEvent;
			_dmgArea.gameObject.SetActive(false);
			
			fireDamageTrigger.DamageEvent += _OnDamageEvent;
			attackDmgTrigger.DamageEvent += _OnDamageEvent;
			
			_leapAttackPatience = _superCreeperParam.leapNotAttackingMaxPatience;
			_leapToTargetMinRangeSq = Mathf.Pow(_superCreeperParam.leapToTargetMinRange, 2);
			StartCoroutine(_BeetleChasingRoutine());

			firePoint.SetParent((_superCreeperMinion.Geometry as CreeperMinionGeometry).fireFxTransform);
			firePoint.Defaults();
			
			// The pool is moved to the scene root, so it no longer moves with the minion.
			bulletPool.transform.SetParent(null);

			_hitFxData = new GameFxManager.PlayFxData(_superCreeperMinion.Id, new Vector3[1]);
		}

		bool _OnDamageEvent(DamageTrigger damageTrigger, DamageReceiver damageReceiver, float damage)
		{
			if (damage > 0 && damageReceiver != null)
			{
				// The shared one-slot data is reused; the effect sits 3 units above the damaged
				// object.
				_hitFxData.data[0] = damageReceiver.transform.position + Vector3.up * 3;
				GameManagers.Fx.Play(FxTarget.Everyone,
									 (int) hit,
									 _hitFxData,
									 out _);
			}

			return false;
		}

		public override void Run()
		{
			if (!_readyToFight ) 
			{ 
				// Nothing runs until the match reaches PLAY, and the frame it does still returns.
				if ( GameManagers.Match?.GetState() == MatchManager.State.PLAY ) _readyToFight = true;
				return; 
			}
			if (_dead) return;
			
			if (_leaping)
			{
				// During a leap only a running fire attack keeps the base behaviour going.
				if (_fireAttacking) base.Run();
				return;
			}

			if (_beetleToChase != null)
			{
				_ChaseHealBeetle();
				return;
			}

			if (_biting)
			{
				// Once the beetle is eaten or cleared, a bite still open is closed here.
				_superCreeperMinion.EndConsumeBeetle();
				_biting = false;
			}
			
			// Patience drains only while not attacking; a target beyond leapToTargetMinRange (33,
			// so 1089 squared) zeroes it at once.
			if (!_attacking) _leapAttackPatience -= Time.deltaTime;
			
			if (_followedTarget != null && 
				_leapToTargetMinRangeSq < VectorMath.V3DeltaSqrMagnitude(transform.position, _followedTarget.gameObject.transform.position)) _leapAttackPatience = 0;
			
			if (_biting) return;
			
			if (_leapAttackPatience <= 0 && !_leaping)
			{
				if (_leapRoutine != null) StopCoroutine(_leapRoutine);
				// A fresh leap routine replaces any earlier one.
				_leapRoutine = StartCoroutine(_LeapRoutine());
			}
			base.Run();
		}

		/// <summary>
		/// Walks to the beetle with the stopping distance set to biteAttackRange. Within that range
		/// it starts the bite routine once, turns toward the beetle itself at angularSpeed and,
		/// while biting, keeps the agent from rotating. The beetle is eaten later by OnAnimBite.
		/// </summary>
		void _ChaseHealBeetle()
		{
			if (!_minion.NavAgent.enabled) _minion.NavAgent.enabled = true;
			if (_minion.NavAgent.isStopped) _minion.NavAgent.isStopped = false;
			_minion.NavAgent.SetDestination(_beetleToChase.transform.position);
			_minion.MovementState = true;
			_minion.NavAgent.stoppingDistance = _superCreeperParam.biteAttackRange;

			if (VectorMath.V3DeltaMagnitude(_beetleToChase.transform.position, _minion.transform.position) < _superCreeperParam.biteAttackRange)
			{
				if (!_biting)
				{
					if (_biteRoutine != null) StopCoroutine(_biteRoutine);
					_biteRoutine = StartCoroutine(_BiteRoutine());
				}
				else _minion.NavAgent.updateRotation = false;
			
				var forwardRotation = Quaternion.LookRotation((_beetleToChase.transform.position - _minion.transform.position).WithY(0));
				_minion.transform.rotation = Quaternion.RotateTowards(_minion.transform.rotation, forwardRotation, Params.angularSpeed * Time.deltaTime);
			}
			else _minion.NavAgent.updateRotation = true;
		}
		
		public void OnAnimLeapStomp()
		{
			if (_stompDamageRoutine != null) StopCoroutine(_stompDamageRoutine);
			_stompDamageRoutine = StartCoroutine(_StompDamageRoutine());
			_superCreeperMinion.ToggleCollision(true);
		}

		public void OnAnimLeapJump()
		{
			_leapStarted = true;
			_superCreeperMinion.ToggleCollision(false);
		}
		
		public void OnAnimBite()
		{
			// Only a living beetle is eaten; clearing it afterwards makes Run leave the chase
			// branch.
			if (_beetleToChase != null && _beetleToChase.State != Actor.States.Dead)
			{
				_superCreeperMinion.CreeperRage += _superCreeperMinion.CreeperParams.rageGeneration;
				_beetleToChase.ConsumeForHpMinion(_superCreeperMinion);
				_beetleToChase = null;
			} 
		}

		IEnumerator _BiteRoutine()
		{
			_biting = true;
			_superCreeperMinion.BeginConsumeBeetle();
			
			yield return new WaitForSeconds(_superCreeperParam.biteTime);
			
			// Chew chance grows by biteChewChance after each bite without a chew and resets after
			// a chew: with 0.2 the first bite cannot chew, the second chews at 0.2, the third at
			// 0.4.
			if (Random.value < _currentChewChance)
			{
				yield return new WaitForSeconds(_superCreeperParam.chewTime);
				_currentChewChance = 0;
			}
			else _currentChewChance += _superCreeperParam.biteChewChance;
			
			_superCreeperMinion.EndConsumeBeetle();
			_biting = false;
		}

		IEnumerator _BeetleChasingRoutine()
		{
			yield return null;
			
			var waitRand = Random.Range(_superCreeperParam.healBeetleChaseMinCooldown, 
										_superCreeperParam.healBeetleChaseMaxCooldown);

			// Each round waits until no beetle is being chased and hit points are at most
			// beetleChaseMinHpRatio of the maximum (0.5 of 1000 is 500). It then waits a random
			// 2–14 s, waits until not attacking, leaping or firing, and waits until a beetle
			// exists. Finally it takes the beetle closest to the minion.
			while(_superCreeperMinion.HitPoints > 0)
			{
				yield return new WaitUntil(() => _beetleToChase == null 
												 && _superCreeperMinion.HitPoints <= 
													_superCreeperParam.beetleChaseMinHpRatio * _superCreeperParam.hitpoints);
				waitRand = Random.Range(_superCreeperParam.healBeetleChaseMinCooldown, 
				                        _superCreeperParam.healBeetleChaseMaxCooldown);
				yield return new WaitForSeconds(waitRand);
				yield return new WaitUntil(() => !_attacking && !_leaping && !_fireAttacking);
				yield return new WaitUntil(() => _superCreeperMinion.beetleSpawner.GetMinionCount() > 0);
				_beetleToChase = _superCreeperMinion.beetleSpawner.GetClosestMinion(transform.position) as HealBeetleMinion;
			}
		}
		
		IEnumerator _StompDamageRoutine()
		{
			// Damage is rescaled by the current multiplier at every stomp; the area stays active
			// for only one frame.
			_dmgArea.damage = (int) (_superCreeperParam.stompDamage * _minion.AttackDamageMultiplier);
			_dmgArea.transform.position = transform.position;
			_dmgArea.gameObject.SetActive(true);
			yield return null;
			_dmgArea.gameObject.SetActive(false);
		}
		
		IEnumerator _LeapRoutine()
		{
			const float turnSpeed = 600.0f;
			_leaping = true;
			_leapAttackPatience = Random.Range(_superCreeperParam.leapNotAttackingMinPatience,
			                                         _superCreeperParam.leapNotAttackingMaxPatience);
			
			// The leap waits until no attack, fire or bite is running and no root motion flags are
			// set.
			yield return new WaitUntil( () => !_attacking && !_fireAttacking && !_biting && _minion.MovementRootFlags <= 0 );
			
			if(_minion.NavAgent.enabled)
			{
				_minion.NavAgent.isStopped = true;
				_minion.NavAgent.enabled = false;
			}
			
			_leapStarted = false;
			_superCreeperMinion.BeginLeapStart();
			
			// Movement starts only after the LeapJump animation event sets _leapStarted.
			yield return new WaitUntil(() => _leapStarted);

			var t = _superCreeperParam.leapTotalTime;
			// With no followed target a random hero is picked, so allHeroPlayers must not be
			// empty.
			var targetLeapPosition = _followedTarget != null ? 
										 _followedTarget.gameObject.transform.position :
	                                     PlayerEntity.allHeroPlayers[Random.Range(0, PlayerEntity.allHeroPlayers.Count)].transform.position;
			var startPosition = transform.position;
			
			
			while(t > 0)
			{
				if(_minion.NavAgent.enabled)
				{
					_minion.NavAgent.isStopped = true;
					_minion.NavAgent.enabled = false;
				}
				// Progress runs from 0 to 1 over leapTotalTime in fixed steps: with a total of
				// 1.2, after 0.6 s the curve is evaluated at 0.5.
				_superCreeperMinion.minionRigidBody.MovePosition(Vector3.Lerp(startPosition, targetLeapPosition, 
				                                                              leapMovementCurve.Evaluate(1.0f - t/_superCreeperParam.leapTotalTime)));
				
				t -= Time.fixedDeltaTime;
				
				// Only during the first leapHeadingUpdateExtraTime seconds (0.5 of 1.2 by default)
				// does the landing point track the target and the body turn at up to 600°/s; after
				// that the landing point stays fixed.
				if (_superCreeperParam.leapHeadingUpdateExtraTime > _superCreeperParam.leapTotalTime - t)
				{
					targetLeapPosition = _followedTarget != null ? 
											 _followedTarget.gameObject.transform.position :
											 PlayerEntity.allHeroPlayers[Random.Range(0, PlayerEntity.allHeroPlayers.Count)].transform.position;
					var forwardRotation = Quaternion.LookRotation((targetLeapPosition - _minion.transform.position).WithY(0));
										  
					_superCreeperMinion.minionRigidBody.MoveRotation(Quaternion.RotateTowards(_minion.transform.rotation, forwardRotation, turnSpeed * Time.deltaTime));
				}
				yield return new WaitForFixedUpdate();
			}
			_superCreeperMinion.CreeperRage += _superCreeperMinion.CreeperParams.rageGeneration;
			// The agent is turned back on here; collision comes back at the stomp event instead.
			_minion.NavAgent.enabled = true;
			_leaping = false;
		}

		protected override IEnumerator _FireAttackRoutine()
		{
			var _creeperMinion = _minion as CreeperMinion;
			
			_fireAnim = false;
			_creeperMinion.SyncFireAttackState(true);
			_fireAttacking = true;

			yield return new WaitUntil(() => _fireAnim);
			
			// Fires at once, then every interval divided by the attack speed multiplier: 0.5 s at
			// multiplier 2 gives a bullet every 0.25 s, about 40 over 10 s. The loop stops early
			// once _fireAttacking is cleared.
			for (float t = _creeperMinion.CreeperParams.fireAttackTime, fireCd = 0.0f; _fireAttacking && t > 0; t -= Time.deltaTime, fireCd -= Time.deltaTime)
			{
				if (fireCd <= 0)
				{
					fireCd = _superCreeperParam.bulletFireInterval / _minion.AttackSpeedMultiplier;
					FireBullet();
				}
				yield return null;
			}
			
			_creeperMinion.SyncFireAttackState(false);
			_fireAttacking = false;
			// The fire animation flag stays set through the recovery wait.
			yield return new WaitForSeconds(_creeperMinion.CreeperParams.fireAttackRecover);
			_fireAnim = false;
		}
		
		public void FireBullet()
		{
			// With no target no bullet is fired; a target search runs instead and the next shot
			// can use its result.
			if (_followedTarget == null)
			{
				_TargetFinding(false, targetsCollectionSec);
				return;
			}

			var projectile = bulletPool.Get<Projectile>();
			projectile.DamageTrigger.damage = (int)(_superCreeperParam.bulletDamage * _minion.AttackDamageMultiplier);
			projectile.DamageTrigger.rage = 0;
			projectile.DamageTrigger.Owner = _minion.Id;
			projectile.DamageTrigger.damageType = DamageType.Minion;
			projectile.DamageTrigger.DamageEvent += _OnDamageEvent;
			
			// The aim is flattened to the ground plane, turned by a random yaw within
			// ±bulletSpread degrees, then scaled to bulletSpeed.
			var bulletSpawn = firePoint.forward;
			bulletSpawn.y = 0;
			bulletSpawn =  Quaternion.Euler(0,
			                               Random.Range(-_superCreeperParam.bulletSpread, 
			                                           _superCreeperParam.bulletSpread),
			                               0) * bulletSpawn;
			bulletSpawn = bulletSpawn.normalized * _superCreeperParam.bulletSpeed;
			projectile.Play(null, new[]{firePoint.position, bulletSpawn}, null,
			                (int) bullet, (int) bulletHit);
		}

		public override void StopFireAttack()
		{
			base.StopFireAttack();
			
			// With leapAfterStunChance (0.7) the patience is zeroed, so the next Run starts a
			// leap; any beetle chase is dropped as well.
			_leapAttackPatience = Random.value < _superCreeperParam.leapAfterStunChance ? 0 : _leapAttackPatience;
			_beetleToChase = null;
			_biting = false;
		}
	}
}
