/*
 * Minion whose count is kept in a static field, raised when the master starts and lowered on
 * destroy; the shroom hazard waits for it to reach zero. On start, an unowned minion hurries and
 * takes the boss player as owner, and one carrying the boss marker id takes the boss player's id.
 * A hit from a player entity aims the explode attack at that player, and melee hero hits are
 * rescaled first.
 */
using UnityEngine;

namespace TalviNix
{
    public class ShroomSpitterMinion : Minion
    {
        public static int s_shroomSpitters;
        public const int e_hurryUp = 6;
        public const int e_fall = 7;
        public const int e_stagger = 8;

        public override void OnStartMaster()
        {
            base.OnStartMaster();

            s_shroomSpitters++;
        }

        protected override void _OnStateChanged(States state)
        {
            base._OnStateChanged(state);

        }

        public override void OnStartSlave()
        {
            base.OnStartSlave();
            
            //First minion doent have a Owner, so they go towards the player.
            if (ownerId == EntityId.Invalid)
            {
                HurryUp();
                if (PlayerEntity.bossPlayer != null)
                    ownerId = PlayerEntity.bossPlayer.Id;
            }
            else if (ownerId.Value == EntityId.Invalid.Value - 1) //EID used by bosses
            {
                if (PlayerEntity.bossPlayer != null)
                    ownerId = PlayerEntity.bossPlayer.Id;
            }

            (Geometry as MinionGeometry).IsMoving = true;
        }

        public override float OnReceiveDamage(EntityId owner, float value, DamageType type, HeroRageLevel rageLevel = HeroRageLevel.None)
        {
            // Only the master applies damage; other copies report zero.
            if (!isMaster)
                return 0;

            PlayerEntity heroEntity = PlayerEntity.GetPlayerEntity(owner);
            // The explode attack is pointed at the player who dealt the hit.
            if (heroEntity != null)
            {
                (MinionAttack as MinionExplodeShroom).OverrideTransform = heroEntity.gameObject.transform;

                var heroParams = heroEntity.character.Parameters as HeroParameters;
                if (heroParams != null && heroParams.classType == HeroClassType.melee)
                {
                    // Melee hits pass the difference instead: with 10 hit points, a 3-point hit
                    // passes 7, while a hit at or above HitPoints, say 12, passes unchanged.
                    value = HitPoints > value ? HitPoints - value : value;
                    return base.OnReceiveDamage(owner, value, type, rageLevel);
                }
            }

            return base.OnReceiveDamage(owner, value, type, rageLevel);
        }

        /// <summary>
        /// The attack, when present, and the geometry both switch to hurry mode; the e_hurryUp
        /// control event does the same.
        /// </summary>
        public void HurryUp()
        {
            if(_minionAttack != null)
                (_minionAttack as MinionExplodeShroom).HurryUp();

            (Geometry as ShroomSpitterMinionGeometry).HurryUp();
        }

        public void Fall ()
        {
            (Geometry as ShroomSpitterMinionGeometry).Fall();
        }

        protected override void _OnControlEvent(int eventId, IEventData data)
        {
            base._OnControlEvent(eventId, data);

            if (e_hurryUp == eventId)
            {
                if (_minionAttack != null)
                    (_minionAttack as MinionExplodeShroom).HurryUp();

                (Geometry as ShroomSpitterMinionGeometry).HurryUp();
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            s_shroomSpitters--;
        }
    }
}
