/*
 * Frost Guardian defend action, run by the minion attack controller. When played with a target, it
 * freezes the minion's movement and plays the chosen animation. It spawns a healing totem if fewer
 * than maxTotems exist, plus a population of minions. It then keeps turning toward the target for
 * the configured duration before handing control back. Totem stats come from
 * FrostGuardDefendParameters through the spawn callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace TalviNix
{
    public class FrostGuardianDefendBehaviour : MinionAttackBehaviour
    {
        // Configurables
        public Assets.PrefabAssetReference healTotemActor;
        public PopulationSpawner spawner; 
        /// <summary>
        /// Animation index passed to the minion geometry while defending.
        /// </summary>
        public int animationId;        
        // References
        protected Coroutine _attackHitRoutine;
        // Common
        protected FrostGuardDefendParameters _defendParams;
        private BaseMinion _minion;

        #region Behaviour Logic

        public override void Initialize(MinionAttackController controller)
        {
            base.Initialize(controller);
            _minion = _attackController.Minion;
            _defendParams = _parameters as FrostGuardDefendParameters;
        }

        public override void Play()
        {
            // Without a target, the action does not start at all.
            if (_attackController.Target == null)
            {
                return;
            }

            base.Play();
            StartCoroutine(_DefendRoutine());
        }

        public override void Stop()
        {
            base.Stop();
            StopAllCoroutines();
        }
        

        #endregion

        #region Coroutines

        IEnumerator _DefendRoutine()
        {
            // Rotation is driven by hand below, so the agent's own rotation is switched off until
            // the routine ends.
            _minion.NavAgent.updateRotation = false;
            _minion.NavAgent.isStopped = true;
            _minion.MovementState = false;

            (_minion.Geometry as MinionGeometry).PlayAnimation(animationId);
            _SpawnHealingTotem();
            _SpawnMinions();

            float time = 0f;
            // Ends early if the target is lost.
            while (time < _parameters.duration)
            {
                if (_attackController.Target == null)
                {
                    break;
                }

                // Perform look rotation
                Vector3 lookDir = (_attackController.Target.position - _minion.transform.position).WithY(0f);
                Quaternion newRotation;
                // Skips the turn when the target is straight above or below, because LookRotation
                // needs a non-zero direction.
                if (lookDir != Vector3.zero)
                {
                    newRotation = Quaternion.LookRotation(lookDir);
                    // The turn is capped at turnSpeed degrees per second: at 180 and a 0.02-second
                    // frame, that is 3.6 degrees.
                    _minion.transform.rotation =
                        Quaternion.RotateTowards(_minion.transform.rotation, newRotation, _parameters.turnSpeed * Time.deltaTime);
                }

                time += Time.deltaTime;
                yield return null;
            }

            yield return null;
            yield return new WaitForEndOfFrame();

            // Movement is restored before the controller is told the action has ended.
            _minion.NavAgent.updateRotation = true;
            _minion.NavAgent.isStopped = false;
            _attackController.Stop();
        }


        private void _SpawnHealingTotem()
        {
            // Static count of live FrostGuardianTotemActor instances. At the default cap of 3, a
            // fourth defend spawns no totem but still spawns minions.
            if (FrostGuardianTotemActor.TotemCount >= _defendParams.maxTotems)
            {
                return;
            }

            // Spawn in a random position in boss' forward direction
            var randomRotation = Quaternion.Euler(0, UnityEngine.Random.Range(-_defendParams.totemSpawnArc, _defendParams.totemSpawnArc), 0);
            // Same placement as the Corrupted Guardian: a yaw of ±totemSpawnArc degrees (60 by
            // default) around forward, at totemSpawnRange, pulled back to where the nav mesh ray
            // stops.
            var spawnPosition = transform.position + randomRotation * transform.forward * _defendParams.totemSpawnRange;
            // Raycast to move totem inside navmesh
            _minion.NavAgent.Raycast(spawnPosition, out var navMeshHit);

            // Set position if hit was found
            if (navMeshHit.hit)
            {
                spawnPosition = navMeshHit.position;
            }
            
            GameManagers.Actors.Spawn(_minion.Id, healTotemActor.GetPrefab(), spawnPosition, randomRotation, _TotemSetup);
        }

        private void _SpawnMinions()
        {
            // Populations are created on the spawner only when a MonsterDirector exists; Spawn
            // runs either way.
            if (MonsterDirector.Instance)
            {
                MonsterDirector.Instance.CreatePopulations(spawner);
            }
            spawner.Spawn();
        }
        
        /// <summary>
        /// Spawn callback that copies the health and heal settings onto the new totem. Objects
        /// without the totem component are left unchanged.
        /// </summary>
        private void _TotemSetup(GameObject totemObject)
        {
            // Add stats to totem
            FrostGuardianTotemActor totemScript = totemObject.GetComponent<FrostGuardianTotemActor>();
            if (totemScript)
            {
                totemScript.maxHP = _defendParams.healTotemHp;
                totemScript.healTickInterval = _defendParams.healTickInterval;
                totemScript.healTickAmount = _defendParams.healTickAmount;
            }
        }
        #endregion
    }
}
