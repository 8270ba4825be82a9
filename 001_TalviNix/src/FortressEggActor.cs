/*
 * The master copy of an egg minion marks itself alive, hooks damage and modifier callbacks and
 * loads its egg parameters by asset name. It then runs a morph timer that asks the boss weapon
 * effect for an upgrade. Slave copies remove their DamageReceiver, load the same parameters and
 * set up the attack target without a receiver. MorphTime resolves the parameters lazily, so
 * callers get a value even on copies where OnStartMaster never ran.
 */
using System.Collections;
using UnityEngine;

namespace TalviNix
{
    public class FortressEggActor : BaseMinion
    {
        public override void OnStartMaster()
        {
            State = States.Alive;

            DmgReceiver.OnDamageReceivedCallback += OnReceiveDamage;
            DmgReceiver.OnModifierAddedCallback += _AddModifierHandler;

            // Parameters are fetched only if not already set. _config is the same object cast to
            // the egg parameter type, and the morph routine reads morphTime from it.
            if (_parameters == null)
                _parameters = MatchMode.Parameters.GetMinion(this.parameters.name);
            if (_config == null)
                _config = _parameters as FortressEggMinionParameters;

            HitPoints = _parameters.hitpoints;

            // Must start after the lookups above, because the routine reads _config.morphTime.
            StartCoroutine(_MorphRoutine());

            AttackTarget.Setup(this, DmgReceiver);
        }

        public override void OnStartSlave()
        {
            if (!isMaster)
            {
                DamageReceiver _receiver = GetComponent<DamageReceiver>();
                if (_receiver)
                    GameObject.Destroy(_receiver);

                _parameters = MatchMode.Parameters.GetMinion(this.parameters.name);

                // Null is passed because this copy's DamageReceiver was destroyed above.
                AttackTarget.Setup(this, null);
            }

            StartCoroutine(_EggInflateRoutine());
        }

        private FortressEggMinionParameters _config;

        // Just a convenient property to get the morphing time.
        public float MorphTime
        {
            // FortressEggGeometry reads this in its Start to time the grow animation.
            get
            {
                if (_parameters == null)
                    _parameters = MatchMode.Parameters.GetMinion(this.parameters.name);
                if (_config == null)
                    _config = _parameters as FortressEggMinionParameters;

                return _config.morphTime;
            }
        }

        private IEnumerator _EggInflateRoutine()
        {
            yield return new WaitUntil(() => Geometry != null);
        }

        private IEnumerator _MorphRoutine()
        {
            // With morphTime 10 the routine waits 10 s, then polls every frame until the weapon
            // effect allows an upgrade. The State check skips the request if the egg stopped being
            // alive during the wait.
            yield return new WaitForSeconds(_config.morphTime);
            yield return new WaitUntil(() => weaponEffect.CanEggUpgrade());
            if (State == States.Alive)
                weaponEffect.RequestEggMinionUpgrade(this);
        }

        protected override void OnDestroyActor()
        {
            base.OnDestroyActor();
        }
        protected override void OnDestroy()
        {
            base.OnDestroy();
        }

        [HideInInspector]
        public BossWeaponEffect_Fortress weaponEffect;
    }
}
