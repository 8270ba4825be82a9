/*
 * Scores waypoints by how exposed they are to the boss weapon. Each waypoint starts at 1 and loses
 * 0.5 for lying in a box ahead of the weapon and 0.5 for being within 10 units of its target
 * point, giving 1, 0.5 or 0.
 */
using UnityEngine;

namespace TalviNix
{
	public class AIGridBossSensor : AIGridSensor
	{
		private AvatarState _bossState;
		private BossWeapon _bossWeapon;

		public override void Initialize ()
		{
			base.Initialize(); // super

			_bossState = FindObjectOfType<BossAvatarState>();
			if (_bossState)
			{
				_bossWeapon = _bossState.avatar.Weapon as BossWeapon;
			}
		}

		public override float Evaluate (AIWaypoint wp)
		{
			float weight = 1.0f;

			// Blast radius of cursor
			if (_bossState != null && _bossWeapon != null)
			{
				Vector3 delta = wp.Position - _bossWeapon.transform.position;
				float dotFwd = Vector3.Dot(delta, _bossWeapon.transform.forward);
				float dotRight = Vector3.Dot(delta, _bossWeapon.transform.right);
				// The box runs 0 to 20 units forward and under 8 units to either side; a point 10
				// forward and 3 right is inside.
				if (dotFwd > 0f && dotFwd < 20f
					 && dotRight > -8f && dotRight < 8f)
				{
					weight -= 0.5f;
				}

				// Blast radius of actual weapon effect
				if (Vector3.Magnitude(wp.Position - _bossWeapon.GetTarget()) < 10f)
				{
					weight -= 0.5f;
				}
			}
			

			return weight;
		}
	}
}
