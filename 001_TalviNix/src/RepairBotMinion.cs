/*
 * Runs a boss's repair bot. On the master, a coroutine loops through wandering toward the boss,
 * stopping to mine, and a barrel-spawn phase, exposed through AttackPhase and MovementState. The
 * barrel itself is spawned by SpawnBarrel when RepairBotGeometry sees the matching animator event.
 * Stats come from BossGadgetParams_RepairBots. Hit-point events update the lifebar; at zero they
 * play the death effect, and the master stops the loop and destroys the bot.
 */
using System;
using System.Collections;
using UnityEngine;

namespace TalviNix
{
    public class RepairBotMinion : Minion
    {
        [Header("Parameters")]
        public float                    barrelSpawnTime = 1.0f;
        [Header("References")]
        public Transform                barrelSpawnTransform;
        public Assets.PrefabAssetReference barrelActor;
        private BossGadgetParams_RepairBots _botParams;
        private BossAvatarState         _bAs;
        private RepairBotGeometry       _botGeometry;
        
        private Coroutine               _miningRoutine;


        
        public override void OnStartMaster()
        {
            base.OnStartMaster();
            if (_botParams == null)
            {
                _botParams = MatchMode.Parameters.GetBossGadget(parameters.name) as BossGadgetParams_RepairBots;
            }
            if (_botGeometry == null)
            {
                _botGeometry = Geometry as RepairBotGeometry;
            }
            
            // The owner's boss avatar is what the bot walks toward.
            _bAs = PlayerEntity.GetPlayerEntity(ownerId).AvatarState as BossAvatarState;
            HitPoints                    = _botParams.hitPoints;
            NavAgent.speed               = _botParams.movementSpeed;
            _defaultMovementSpeed        = _botParams.movementSpeed;
            NavAgent.angularSpeed        = _botParams.turnSpeed;
            NavAgent.acceleration        = _botParams.acceleration;
            _miningRoutine               = StartCoroutine(_MiningRoutine());
        }

        public override void OnStartSlave()
        {
            base.OnStartSlave();
            if (_botParams == null)
            {
                _botParams = MatchMode.Parameters.GetBossGadget(parameters.name) as BossGadgetParams_RepairBots;
            }
            if (_botGeometry == null)
            {
                _botGeometry = Geometry as RepairBotGeometry;
            }
            _hitPoints = _botParams.hitPoints;
            // Non-master copies neither path nor take damage.
            if (!isMaster)
            {
                NavAgent.enabled = false;
                DmgReceiver.enabled = false;
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
        }

        protected override void _OnControlEvent(int eventId, IEventData data)
        {
            // Hit-point and movement events are handled fully here and not passed to the base;
            // every other event is.
            switch (eventId)
            {
                case e_hitPoints:
                    // Expects FloatEventData; any other payload throws here.
                    _hitPoints = ((FloatEventData)data).value;
                    _botGeometry.lifebar.UpdateLevel(_hitPoints/ _botParams.hitPoints);
                    if (_hitPoints <= 0)
                    {
                        _botGeometry.PlayDeathFx();
                        if (isMaster)
                        {
                            if (_miningRoutine != null)
                            {
                                StopCoroutine(_miningRoutine);
                            }
                            DestroyActor(0.4f);
                        }
                    }

                    break;
                case e_isMoving:
                    _botGeometry.IsMoving = ((BoolEventData)data).value;
                    break;
                        
                default:
                    base._OnControlEvent(eventId, data);
                    break;
            }

        }

        private IEnumerator _MiningRoutine()
        {
            // Waits spawnTime before the first cycle.
            yield return new WaitForSeconds(spawnTime);
            var t = 0f;

            // Hit points are checked only at the start of each cycle; the master also stops the
            // coroutine at death.
            while (_hitPoints > 0)
            {
                AttackPhase = 1;
                t = 0;
                MovementState = true;
                // Picks a fresh destination every changeDestinationTime until wanderingTime is
                // reached, then once more. With 5 and 2, picks happen at 0, 2 and 4 s, the loop
                // exits at 6, and the extra pick gives 8 s of movement.
                while (t < _botParams.wanderingTime)
                {
                    SetBossDestination();
                    yield return new WaitForSeconds(_botParams.changeDestinationTime);
                    t += _botParams.changeDestinationTime;
                }

                SetBossDestination();
                yield return new WaitForSeconds(_botParams.changeDestinationTime);
                // Phase 2 halts the agent for miningTime; phase 3 waits barrelSpawnTime before the
                // next cycle.
                AttackPhase = 2;
                MovementState = false;
                NavAgent.isStopped = true;
                yield return new WaitForSeconds(_botParams.miningTime);
                AttackPhase = 3;
                MovementState = false;
                yield return new WaitForSeconds(barrelSpawnTime);
            }
            MovementState = false;

        }

        public void SetBossDestination()
        {
            // Moves a short hop toward the boss over half the configured range, so 5 to 10 units
            // for 10 and 20. The hop is skewed by 0 to 9 degrees, since the int Range excludes its
            // upper bound.
            var randomDist = UnityEngine.Random.Range(_botParams.minRandomMovementDistance/2, _botParams.maxRandomMovementDistance/2);
            var randomDeg  = UnityEngine.Random.Range(0, 10);
            NavAgent.SetDestination(transform.position + Quaternion.Euler(0f, randomDeg, 0f) * ((_bAs.transform.position - transform.position).normalized * randomDist));
            NavAgent.isStopped = false;
        }
        
        public void SetRandomDestination()
        {
            var randomDist = UnityEngine.Random.Range(_botParams.minRandomMovementDistance, _botParams.maxRandomMovementDistance);
            var randomDeg  = UnityEngine.Random.Range(0, 30);
            var yRot = Quaternion.Euler(0f, randomDeg, 0f);

            // The bot's forward vector is rotated by the orientation that faces the boss direction
            // skewed by 0 to 29 degrees, and the full min-max distance is used.
            var dir = Quaternion.LookRotation(yRot*(_bAs.transform.position-transform.position), Vector3.up)*transform.forward;
            NavAgent.SetDestination(transform.position +dir* randomDist);
            NavAgent.isStopped = false;
        }

        public void SpawnBarrel()
        {
            // The barrel shares the bot's owner and rotation and appears at barrelSpawnTransform.
            GameManagers.Actors.Spawn(ownerId, barrelActor.GetPrefab(), barrelSpawnTransform.position, transform.rotation);
        }

    }
}
