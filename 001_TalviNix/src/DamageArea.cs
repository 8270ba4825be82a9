/*
 * Extends damage triggers so that after base damage succeeds, a hit hero is pushed horizontally
 * away from throwCentre and incapacitated for throwTime seconds. The throw happens only when
 * throwHeroes is set and the receiver's owner object has a HeroAvatarState.
 */
using UnityEngine;

namespace TalviNix
{
    public class DamageArea : DamageTrigger
    {
        public bool throwHeroes = true;
        public float throwTime = 1.2f;
        public Transform throwCentre;

        /// <summary>
        /// When the base class refuses the receiver, this returns false and no throw happens.
        /// </summary>
        protected override bool _ApplyDamage(DamageReceiver receiver, float multiplier = -1)
        {
            if (!base._ApplyDamage(receiver, multiplier))
            {
                return false;
            }

			if (throwHeroes)
			{
				GameObject entityGO = receiver.OwnerId.GameObject;
				if (entityGO)
				{
					HeroAvatarState avatarState = entityGO.GetComponent<HeroAvatarState>();
                    if (avatarState != null)
                    {
                        // throwCentre is moved to the hero's own height, so the direction is flat.
                        // For example, a hero at (3,1,4) and a centre at (0,5,0) give (3,0,4),
                        // which normalises to (0.6,0,0.8).
                        Vector3 direction = (avatarState.transform.position - throwCentre.position.WithY(avatarState.transform.position.y));
                        direction = direction.normalized;
                        avatarState.Incapacitate(direction, throwTime, false);
                    }
                }
            }

            return true;
        }
    }
}
