/*
 * Adjusts the score of every agent waypoint for a hero fighting a boss. It applies penalties where
 * the boss's primary or secondary attack reaches, a curve bonus by distance to the boss footprint,
 * and penalties inside the footprint or beyond the boss as seen from the agent. Initialize finds
 * the boss and its weapon once, and Execute returns early if no boss was found. Scores are raised
 * and lowered from their current value and never set, so the result builds on whatever the
 * waypoints held before.
 */
using UnityEngine;

namespace TalviNix
{
	public class AIVikingScoreWaypointsAction : AIAction
	{
		[Header("Boss attack distances")]
		public float nearPrimaryAttackScore;
		public float nearSecondaryAttackScore;

		[Header("Boss distance")]
		public Utils.RangeCurve distanceToBoss;
		public float distanceScore;

		[Header("Boss footprint")]
		public float insideFootprintScore;
		public float throughBossScore;

		private HeroController _controller;

		private AvatarState _bossState;
		private BossWeapon _bossWeapon;
		private AvatarItemEffect _bossWeaponEffect;

		private Transform _bossTransform;

		private Plane _bossPlane;

		public override void Initialize(AIAgent agent)
		{
			base.Initialize(agent);
			if(agent.Owner)
				_controller = agent.Owner.GetComponent<HeroController>();

			// Matches the exact BossAvatarState type, so a subclass would not be found; the first
			// match is used.
			_bossState = AvatarState.Instances.Find(s => s.GetType() == typeof(BossAvatarState));
			if(_bossState)
			{
				_bossTransform = _bossState.transform;
				_bossWeapon = _bossState.avatar.Weapon as BossWeapon;
				_bossWeaponEffect = AvatarItemEffect.Instances.Find(e => e.AvatarState == _bossState);
			}

			_bossPlane = new Plane();
		}

		public override void Execute()
		{
			base.Execute();

			if(_controller == null || _agent == null || _agent.waypointSet == null || _bossState == null)
				return;

			Vector3 bossTarget = _bossWeapon != null ? _bossWeapon.GetTarget() : Vector3.zero;

			// The plane passes through the boss, its normal from the agent towards the boss, so a
			// waypoint on its far side lies through the boss.
			_bossPlane.SetNormalAndPosition((_bossTransform.position - _agent.transform.position).normalized, _bossTransform.position);

			for(int i = 0; i < _agent.waypointSet.waypoints.Length; i++)
			{
				float distToBoss;
				AIWaypoint waypoint = _agent.waypointSet.waypoints[i];

				Vector3 waypointPos = waypoint.Position;
				waypoint.active = true;

				if(_bossWeapon != null)
				{
					// Boss primary attack
					if(nearPrimaryAttackScore != 0)
					{
						distToBoss = _bossWeaponEffect.GetDistanceToDamage(waypointPos, bossTarget, DamageType.PrimaryAttack);
						// The penalty applies only when the distance to the attack's damage is
						// exactly zero.
						if(distToBoss == 0)
							waypoint.score -= nearPrimaryAttackScore;
					}

					// Boss secondary attack
					if(nearSecondaryAttackScore != 0)
					{
						distToBoss = _bossWeaponEffect.GetDistanceToDamage(waypointPos, bossTarget, DamageType.SecondaryAttack);
						if(distToBoss == 0)
							waypoint.score -= nearSecondaryAttackScore;
					}
				}

				// Boss footprint
				bool inBoss;
				distToBoss = _bossState.PlayerCollision.GetDistanceToFootprint(waypointPos, out inBoss);

				// Position relative to boss
				if(distanceScore != 0)
					waypoint.score += distanceToBoss.GetValue(distToBoss) * distanceScore;

				// Penalize it if it is inside or behind the boss
				if(inBoss)
				{
					if(insideFootprintScore != 0)
						waypoint.score -= insideFootprintScore;
				}
				else if(throughBossScore != 0 && !_bossPlane.SameSide(_agent.transform.position, waypointPos))
				{
					// For example, with the agent at the origin and the boss at z 10, the plane is
					// z = 10, so a waypoint at z 12 is penalized and one at z 8 is not.
					waypoint.score -= throughBossScore;
				}

			}
		}
	}
}
