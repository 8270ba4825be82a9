/*
 * Holds ranged minion state. Both master and slave cast the base parameters to the ranged config.
 */
using UnityEngine;

namespace TalviNix
{


    public class FortressRangedMinion : BaseMinion
    {
        // custom properties
        public FortressRangedMinionParameters Config;
        [HideInInspector]
        public BossWeaponEffect_Fortress weaponEffect;
        // custom fields, flags
        private Coroutine _morphRoutine;
        /// <summary>
        /// Set only on the master. ReadyToMorph turns true once more than morphTime seconds have
        /// passed since spawn, e.g. after 10 s with the default.
        /// </summary>
        private float _spawnTime;
        // Custom accessors
        public bool ReadyToMorph { get { return Time.time - _spawnTime > Config.morphTime; } }

        /// <summary>
        /// True only while a weapon effect is assigned and its rangeAttacking flag is set.
        /// </summary>
        public bool CanAttack
        {
            get
            {
                return (weaponEffect && weaponEffect.rangeAttacking ? true : false);
            }
        }
        public override void OnStartMaster()
        {
            base.OnStartMaster();
            Config = _parameters as FortressRangedMinionParameters;
            _spawnTime = Time.time;
        }

        public override void OnStartSlave()
        {
            base.OnStartSlave();
            Config = _parameters as FortressRangedMinionParameters;
        }
    }
}
