/*
 * Scores every hero player and every attack target of the configured affiliation for the boss's
 * AI, then publishes the top scorer, the score gap to the current target and counts of targets
 * within attack reach of the cursor. Initialize caches the boss controller, cursor, avatar state,
 * the first derived boss weapon effect and the target collection. Evaluate walks heroes first and
 * then minions, and a target must beat the best score strictly, so on a tie the earlier entry
 * keeps the lead. Each hero's damage stat is looked up once and then cached.
 */
using UnityEngine;
using TalviNix.Utils;
using TalviNix.StatsAndAwards;
using System.Collections.Generic;

namespace TalviNix
{
	public class AIBossAggroSensor : AISensor 
	{
		[Header("Viking stats scores")]
		public float  	dpsScore = 10f;

		[Header("Viking state scores")]
		public float  	aliveScore = 10f;
		public float  	rageReadyScore = 10f;
		public float  	abilityReadyScore = 10f;

		[Header("Context scores")]
		public float  	distToBossScore = 10f;
		public float  	distToCursorScore = 10f;

		[Header("Control")]
		public AIBoolProperty randomizeAggro;

		[Header("Viking Minions")]
		public float  				minionPriorityScore = 100f;
		[EnumFlags]
		public TargetAffiliation	vikingMinionsAffiliation = TargetAffiliation.HeroArmy;

		[Header("Aggro targets")]
		public AIObjectProperty currentTarget;
		public AIObjectProperty bestAggro;
		public AIFloatProperty aggroScoreDelta;
		public AIBoolProperty currentTargetAlive;
		public AIFloatProperty AliveTargetsRatio;

		public float 		primaryAttackOpportunityRange = 1f;
		public float 		secondaryAttackOpportunityRange = 1f;
		[Header("Attack targets")]
		public AIIntProperty	PrimaryAttackTargets;
		public AIIntProperty	SecondaryAttackTargets;

		public RangeCurve dpsCurve;
		public RangeCurve distToBossCurve;
		public RangeCurve distToCursorCurve;

		private BossAvatarState				_avatarState;
		private BossController				_controller;
		private BossCursor					_cursor;
		private BossWeaponEffect			_weaponEffect;
		/// <summary>
		/// Filled lazily by _GetVikingDps; a hero whose stat is not yet found is looked up again on
		/// the next call.
		/// </summary>
		private Dictionary<HeroPlayer, DamageDealtStat> _damageStats = new Dictionary<HeroPlayer, DamageDealtStat>();
		private StatsCollector				_statsCollector;
		private TargetManager.AttackTargetsCollection	_attackTargets;
		private Vector3						_targetPos;
		private Vector3						_delta;

		public override void Initialize ()
		{
			base.Initialize ();
			if (Agent.Owner)
			{
				_controller = Agent.Owner.GetComponent<BossController> ();
				_cursor = _controller.Cursor;
				_avatarState = _controller.AvatarState as BossAvatarState; 
				if (_avatarState)
				{
					foreach (AvatarItemEffect effect in _avatarState.ItemEffects.Values)
					{
						// IsSubclassOf is false for BossWeaponEffect itself, so only a derived
						// effect type can be picked; the first one found wins.
						if (effect.GetType().IsSubclassOf(typeof(BossWeaponEffect)))
						{
							_weaponEffect = effect as BossWeaponEffect;
							break;
						}
					}
				}
				_attackTargets = GameManagers.Targeting.GetTargetCollection (vikingMinionsAffiliation);
			}

			if (GameManagers.Awards != null)
			{
				_statsCollector = GameManagers.Awards.Collector;
			}
		}

		public override void Evaluate ()
		{
			base.Evaluate ();

			// Without a boss avatar state nothing is scored and every output keeps its previous
			// value.
			if (Agent == null || _avatarState == null)
				return;

			bool			randomize = false;
			if (randomizeAggro)
				randomize = randomizeAggro.Value;

			// Starting at -1 lets any scanned target, even one scoring 0, become the best;
			// currentAggroScore stays -1 when the current target is in neither list.
			float 		bestAggroScore = -1f;
			float 		currentAggroScore = -1f;
			GameObject	newAggroTarget = null;
			int			vikingsAlive = 0;
			int 		primaryAttackTargets = 0;
			int 		secondaryAttackTargets = 0;
			bool		currentTargetStateAlive = false;

			// evaluate vikings
			for (int i = 0; i < PlayerEntity.allHeroPlayers.Count; i++)
			{
				float targetAggroScore = 0f;
				HeroPlayer	player = PlayerEntity.allHeroPlayers[i] as HeroPlayer;
				if (player.AvatarState.CurrentState == AvatarState.State.Alive)
				{
					Vector3 playerPos = player.transform.position;
					if (randomize)
					{
						// In random mode the current target scores 0 and every other target gets
						// an integer in 0..99.
						if (currentTarget.Value != player.gameObject)
							targetAggroScore = Random.Range (0, 100);
					} else {

						// Viking stats scoring
						targetAggroScore += aliveScore;
						float value = _GetVikingDps(player);
						// The curve maps raw DPS to a weight that dpsScore scales: a curve value
						// of 0.5 with dpsScore 10 adds 5 points.
						targetAggroScore += dpsCurve.GetValue(value) * dpsScore;

						Gadget gadget = (player.AvatarState.avatar as HeroAvatar).SelectableGadget;
		                if (gadget != null && gadget.CanBeUsed)
		                {
		                    targetAggroScore += rageReadyScore;
		                }
						gadget = (player.AvatarState.avatar as HeroAvatar).AbilityItem;
		                if (gadget != null && gadget.CanBeUsed)
		                {
		                    targetAggroScore += abilityReadyScore;
		                }

						targetAggroScore += distToBossCurve.GetValue (VectorMath.V3DeltaMagnitudeXZ(playerPos, _avatarState.transform.position)) * distToBossScore;						
						targetAggroScore += distToCursorCurve.GetValue(VectorMath.V3DeltaMagnitudeXZ(playerPos, _cursor.GetPosition())) * distToCursorScore;
					}

					// Attack opportunities are counted in both scoring modes, from the weapon
					// effect's damage distance for this position measured with the cursor
					// position.
					if (_weaponEffect.GetDistanceToDamage(playerPos, _cursor.GetPosition(), DamageType.PrimaryAttack) < primaryAttackOpportunityRange)
					{
						primaryAttackTargets++;
					}
					if (_weaponEffect.GetDistanceToDamage(playerPos, _cursor.GetPosition(), DamageType.SecondaryAttack) < secondaryAttackOpportunityRange)
					{
						secondaryAttackTargets++;
					}
					vikingsAlive++;
				}
				if (targetAggroScore > bestAggroScore)
				{
					bestAggroScore = targetAggroScore;
					newAggroTarget = player.gameObject;
				}
				// Checked after the best-score test so the current target's own score feeds
				// aggroScoreDelta; a dead current target reports alive as false.
				if (currentTarget.Value == player.gameObject)
				{
					currentAggroScore = targetAggroScore;
					currentTargetStateAlive = player.AvatarState.CurrentState == AvatarState.State.Alive;
				}
			}

			// evaluate viking minions
			for (int i = 0, c = _attackTargets.Count; i < c; i++)
			{
				float targetAggroScore = 0f;
				GameObject	target = _attackTargets[i].gameObject;
				Vector3 targetPos = target.transform.position;
				if (randomize)
				{
					if (currentTarget.Value != target)
						targetAggroScore = Random.Range (0, 100);
				} else {
					// Minions skip the hero stat terms and start from minionPriorityScore before
					// the same two distance terms are added.
					targetAggroScore = minionPriorityScore;
					targetAggroScore += distToBossCurve.GetValue (VectorMath.V3DeltaMagnitudeXZ(targetPos, _avatarState.transform.position)) * distToBossScore;						
					targetAggroScore += distToCursorCurve.GetValue(VectorMath.V3DeltaMagnitudeXZ(targetPos, _cursor.GetPosition())) * distToCursorScore;
				}
				if (_weaponEffect.GetDistanceToDamage(targetPos, _cursor.GetPosition(), DamageType.PrimaryAttack) < primaryAttackOpportunityRange)
				{
					primaryAttackTargets++;
				}
				if (_weaponEffect.GetDistanceToDamage(targetPos, _cursor.GetPosition(), DamageType.SecondaryAttack) < secondaryAttackOpportunityRange)
				{
					secondaryAttackTargets++;
				}

				if (targetAggroScore > bestAggroScore)
				{
					bestAggroScore = targetAggroScore;
					newAggroTarget = _attackTargets[i].gameObject;
				}
				if (currentTarget.Value == target)
				{
					currentAggroScore = targetAggroScore;
					// Any current target found in the minion collection counts as alive.
					currentTargetStateAlive = true;
				}
			}

			bestAggro.Value = newAggroTarget;
			// For example, a best score of 42 against a current score of 30 gives 12, and with no
			// current target found it gives 43.
			aggroScoreDelta.Value = bestAggroScore - currentAggroScore;

			if (AliveTargetsRatio)
			{
				IEventData data = GameManagers.Match.Mode.GetEventData(EventDataId.PlayersLifeLimit);
				// The denominator is the alive heroes plus the dead ones, capped at the life-limit
				// value: 4 heroes, 3 alive and a limit of 2 give 3 + min(1, 2) = 4, so the ratio
				// is 0.75. Without that event data the ratio is 1.
				int count = data != null ? vikingsAlive + Mathf.Min(PlayerEntity.allHeroPlayers.Count - vikingsAlive, (data as IntEventData).value) : 0;
				if (data != null && count > 0)
					AliveTargetsRatio.Value = ((float)vikingsAlive)/count;
				else
				AliveTargetsRatio.Value = 1f;
			}
			if (currentTargetAlive)
			{
				currentTargetAlive.Value = currentTargetStateAlive;
			}
			if (PrimaryAttackTargets)
			{
				PrimaryAttackTargets.Value = primaryAttackTargets;
			}
			if (SecondaryAttackTargets)
			{
				SecondaryAttackTargets.Value = secondaryAttackTargets;
			}
		}

		/// <summary>
		/// Returns total damage divided by the collector's current duration, so 600 damage over a
		/// duration of 60 gives 10. It prefers the RangedAttack stat and tries MeleeAttack only
		/// when no RangedAttack stat exists. A RangedAttack stat that is not a DamageDealtStat, a
		/// missing stat or a missing collector gives 0.
		/// </summary>
		private float _GetVikingDps(HeroPlayer player)
		{
			if (_statsCollector == null)
				return 0f;

			DamageDealtStat	damageStat = null;
			if (!_damageStats.TryGetValue(player, out damageStat))
			{
				PlayerGameplayStats stats = _statsCollector[player.character.RoomPlayer];
				if (stats != null)
				{
					GameplayStat stat = stats.GetGameplayStat("RangedAttack");
					if (stat != null)
					{
						damageStat = stat as DamageDealtStat;
					} else {
						stat = stats.GetGameplayStat("MeleeAttack");
					}
					if (stat != null)
					{
						damageStat = stat as DamageDealtStat;
					}
					if (damageStat != null)
					{
						_damageStats.Add (player, damageStat);
					}
				}
			}

			if (damageStat != null)
			{
				return damageStat.totalDamage / _statsCollector.CurrentDuration;
			}
			return 0f;
		}
	}
}
