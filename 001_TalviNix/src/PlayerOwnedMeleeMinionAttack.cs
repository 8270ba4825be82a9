/*
 * Melee attack behaviour for a minion owned by a player: it picks enemies near the owner's avatar,
 * goes back to the owner when its target is too far from them, and shows damage numbers for human
 * owners. Initialize resolves the owner from the minion's ownerId and must run before Start, which
 * copies the owner, minion id and team onto the damage trigger. A fallback target set through
 * TargetEntity is preferred both when finding and when following targets. All ranges are compared
 * as squared distances measured from the owner.
 */
using UnityEngine;

namespace TalviNix
{
	public class PlayerOwnedMeleeMinionAttack : MeleeMinionAttack
	{
		public float followRange = 10.0f;
		public float maxHostileRange = 20.0f;
		public float maxTargetingRange = 100.0f;
		public GameFxAssetReference hit;

		protected AvatarState 				_owner;
		protected GameFxManager.PlayFxData 	_dmgNumbersFxData;
		AttackTarget 						_followedAttackTarget;
		float 								_maxHostileSqrDistance;
		float 								_maxTargetingSqrDistance;
		Vector3 							_randomFollowUnitCircle;
		
		public AttackTarget FallbackAttackTarget
		{
			get { return _followedAttackTarget; }
			set { _followedAttackTarget = value; }
		}
		
		public override void Initialize()
		{
			base.Initialize();
			_owner = PlayerEntity.GetPlayerEntity(_minion.ownerId).AvatarState;

			attackDmgTrigger.DamageEvent += AttackDmgTrigger_DamageEvent;
			_maxHostileSqrDistance = maxHostileRange * maxHostileRange;
			_maxTargetingSqrDistance = maxTargetingRange * maxTargetingRange;
		}

		protected override void Start()
		{
			base.Start();
			attackDmgTrigger.OwnerAvatarState = _owner;
			attackDmgTrigger.Owner = _minion.Id;
			attackDmgTrigger.TeamId = _minion.AttackTarget.GetTeamId();
			attackDmgTrigger.damageType = DamageType.Minion;
			attackDmgTrigger.rage = 0;
		} 
		
		public void TargetEntity(EntityId entityId, bool mustOverride)
		{
			// Without mustOverride, an existing fallback target is kept and the new id is ignored.
			if (mustOverride || FallbackAttackTarget == null)
			{
				_followedAttackTarget = GameManagers.Targeting.GetAttackTargetById(entityId);
			}
		}
		
		bool AttackDmgTrigger_DamageEvent(DamageTrigger damageTrigger, DamageReceiver damageReceiver, float damage)
		{
			// Only minions of human players show damage numbers.
			if (!_owner.player.character.RoomPlayer.IsHuman()) return false;
			
			if (damage > 0)
			{
				// Built on first use and then reused; slot 0 holds the hit position and slot 1 the
				// minion's forward direction.
				if(_dmgNumbersFxData == null) _dmgNumbersFxData = new GameFxManager.PlayFxData(_owner.Id, new Vector3[2]);
				_dmgNumbersFxData.data[0] = attackDmgTrigger.transform.position;
				_dmgNumbersFxData.data[1] = transform.forward;
				_dmgNumbersFxData.dmgData = new GameFxManager.DamageFxData(){
					dmgType = (int) attackDmgTrigger.damageType,
					damage = attackDmgTrigger.damage
				};
				GameManagers.Fx.Play(FxTarget.Everyone,
									 (int) hit,
										_dmgNumbersFxData,
									 out _);
			}
			return false;
		}
		
		protected override void _FollowTarget(AttackTarget target)
		{
			// With a target, the base follow runs first. A fallback farther than maxTargetingRange
			// from the owner is dropped. If the target is beyond maxHostileRange from the owner,
			// or a fallback exists, the minion switches to a viable fallback or else drops the
			// target and walks back. Example: maxHostileRange 20 gives 400, so a target 25 units
			// from the owner (625) is left.
			if (_followedTarget != null)
			{
				base._FollowTarget(target);
				if(FallbackAttackTarget != null && 
				   _maxTargetingSqrDistance < VectorMath.V3DeltaSqrMagnitude(FallbackAttackTarget.transform.position,
				                                                             _owner.transform.position)) FallbackAttackTarget = null;
				
				if (_maxHostileSqrDistance < VectorMath.V3DeltaSqrMagnitude(target.transform.position,
                                                                            _owner.transform.position) || 
				    FallbackAttackTarget != null)
				{
					if (FallbackAttackTarget != null && FallbackAttackTarget.IsViable())
					{
						_followedTarget = FallbackAttackTarget;
					}
					else
					{
						_followedTarget = null;
						// Random.value is in 0..1 for both x and z, so the offset lies in the
						// +x/+z quarter and, with followRange 10 and width 2, is up to 12 units on
						// each axis.
						_randomFollowUnitCircle = new Vector3(Random.value, 0, Random.value)*
						                          (followRange + _owner.AttackTarget.GetTargetWidth());
					}
				}
			}
			else
			{
				// With no target the minion heads for the owner plus the stored offset and stops
				// turning with the agent once within attackDistance.
				if(_minion.NavAgent.isStopped) _minion.NavAgent.isStopped = false;
				_minion.NavAgent.SetDestination(_owner.AttackTarget.transform.position + _randomFollowUnitCircle);
				_minion.MovementState = true;
				_minion.NavAgent.stoppingDistance = Params.attackDistance;
				
				if (_minion.NavAgent.remainingDistance < _minion.NavAgent.stoppingDistance) _minion.NavAgent.updateRotation = false;
				else _minion.NavAgent.updateRotation = true;
			}
		}
		
		protected override void _TargetFinding(bool allowPartialPaths, TargetManager.AttackTargetsCollection targetsCollection)
		{
			// Keeps the enemy nearest to the owner, not to the minion. Self, the same team,
			// targets that are not viable, shielded targets unless allowed, and targets behind a
			// NavMesh raycast hit are skipped. A passing fallback target wins at once. If nothing
			// passes, _followedTarget keeps its previous value.
			var minTargetingSqrDist = float.MaxValue;
			for (var i = 0; i < targetsCollection.Count; i++)
			{
				var target = targetsCollection[i];
				if(target == null) continue;
				if(target.Equals(_minion.AttackTarget) || (target.IsShielded() && !Params.targetShieldedVikings)) continue;
				
				if(target.GetTeamId() == _minion.AttackTarget.GetTeamId()) continue;
				if (!target.IsViable()) continue;
				if (_minion.NavAgent.Raycast(target.gameObject.transform.position, out _hitData)) continue;
				if (FallbackAttackTarget == target)
				{
					_followedTarget = FallbackAttackTarget;
					return;
				}
					
				var targetingSqrDist = VectorMath.V3DeltaSqrMagnitude(target.gameObject.transform.position,
				                                                      _owner.transform.position);
					
				// A candidate must also lie strictly inside maxHostileRange of the owner.
				if (targetingSqrDist >= minTargetingSqrDist || targetingSqrDist >= _maxHostileSqrDistance) continue;
				minTargetingSqrDist = targetingSqrDist;
				_followedTarget = target;
			}
		}
	}
}
