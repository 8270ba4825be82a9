/*
 * A self-destructing aggro minion. After attackDuration, if it is still attacking and alive, it
 * spawns damagePrefab as a child and gives its DamageTrigger boss ownership, team, damage and
 * rage. The prefab is destroyed after one physics step, and then death handling and removal run.
 */
using System.Collections;
using UnityEngine;

namespace TalviNix
{
    public class MinionExplode : MinionAggroAttack {
        
        #region Unity Methods

        public GameObject damagePrefab;
        
        #endregion
        
        #region Explosion Method
        
        protected override void _OnAttack(Transform target) {
            base._OnAttack(target);
            // _boolAttacking stays set while a countdown runs, so a repeat _OnAttack starts no
            // second explosion.
            if (!_boolAttacking)
                StartCoroutine(_Explode(_minion.Parameters.attackDuration));
        }
        private bool _boolAttacking = false;
        protected override void _OnDeath() {
            StopAllCoroutines();
            base._OnDeath();
        }

        private IEnumerator _Explode(float time) {
            _boolAttacking = true;
            var startTime = Time.time;
            // Ends early if Stop clears _attacking, for example when every tracked player leaves
            // the aggro trigger. In that case nothing explodes.
            yield return new WaitWhile(() => _attacking && Time.time - startTime < time);
            if (_attacking && _minion.HitPoints > 0f) {
                _minion.AttackPhase = c_FinishAttack;
                
                // explode!
                if (damagePrefab) {
                    var go = Instantiate(damagePrefab, transform);
                    var trigger = go.GetComponent<DamageTrigger>();
                    if (trigger && BossPlayer.instance) {
                        trigger.Owner = BossPlayer.instance.Id;
                        trigger.TeamId = _minion.AttackTarget.GetTeamId();
                        trigger.damageType = DamageType.Minion;
                        trigger.damage = (int)_minion.Parameters.damage;
                        trigger.rage = (int)_minion.Parameters.rageGeneration;
                        var helper = trigger.GetComponent<TalviNix.Utils.DamageTriggerRageGenHelper>();
                        if (helper) {
                            helper.childActor = _minion;
                        }
                    }
                    // The damage object exists for one fixed update, so it can take part in that
                    // physics step before being destroyed.
                    yield return new WaitForFixedUpdate();
                    Destroy(go);
                }
                
                _OnDeath();

                if (_minion.spawner)
                {
                    _minion.spawner.RemoveMinion(_minion, 2f);
                }
                else
                {
                    _minion.DestroyActor(1f);
                }
            }
            _boolAttacking = false;
        }

        #endregion
        
    }
}
