/*
 * An infection that drains hitpoints and, if its host dies while it is still active, releases
 * minions. Awake counts the instance and starts the damage clock, and Setup reads the params and
 * hooks the spawner. OnUpdate ticks damage. OnDestroy checks for an early death and detaches the
 * spawner so it outlives the modifier.
 */
using UnityEngine;

namespace TalviNix
{
    public class Modifier_ShroomInfection : Modifier
    {
        public const ushort c_burstEvent = 1;

        /// <summary>
        /// Count of live instances, raised in Awake and lowered in OnDestroy.
        /// </summary>
        public static int s_totalInfections = 0;

        #region Members

        [Header("Parameters")]
        public GameFxAssetReference explosion;

        public MinionSpawner _minionSpawner;

        private float _lastDamageTime;

        private ModifierParams_ShroomInfection _params;

        private CommandEventData _burstData;

        #endregion


        protected override void Awake()
        {
            base.Awake();

            s_totalInfections++;
            _lastDamageTime = Time.time;
        }

        public override void Setup(int id, ModifierStack modifierStack)
        {
            base.Setup(id, modifierStack);

            _params = _parameters as ModifierParams_ShroomInfection;

            _minionSpawner.OnMinionAdded += _OnMinionSpawned;

            _burstData = new CommandEventData();
            _burstData.modifierCommandId = c_burstEvent;
        }

        protected override void OnUpdate()
        {
            // Each tick removes damageHpRatio of current hitpoints, so damage shrinks as health
            // falls: 1000 HP at 0.05 loses 50, then 47.5. Resetting to Time.time lets ticks drift
            // by up to a frame.
            if (_lastDamageTime + _params.damageInterval < Time.time)
            {
                _lastDamageTime = Time.time;
                _modifierStack.ReceiveDamage(EntityId.Invalid, _modifierStack.GetResource(ModifierStack.ModifiableParameters.HitPoints) * _params.damageHpRatio, DamageType.Environment, HeroRageLevel.None);
            }

            base.OnUpdate();
        }

        public override void Refresh()
        {
            base.Refresh();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            s_totalInfections--;

            // Minions spawn only when the modifier ends before its duration with hitpoints at or
            // below zero.
            if (Time.time - _startTime < _parameters.duration &&
                _modifierStack.GetResource(ModifierStack.ModifiableParameters.HitPoints) <= 0f)
            {
                SpawnObject();
            }
        }

        private GameFxManager.PlayFxData _data;
        private void _PlayBurstFx()
        {
            // Play FX
            _data = new GameFxManager.PlayFxData(EntityId.Invalid, transform.position + Vector3.up);

            int fxId;
            // The handle is discarded, and the explosion, played 1 unit above this object, is
            // never stopped here.
            GameManagers.Fx.Play(FxTarget.Everyone, explosion, _data, out fxId);
        }

        private void _OnMinionSpawned(BaseMinion baseMinion)
        {
            (baseMinion as ShroomSpitterMinion).HurryUp();
        }

        void SpawnObject()
        {
            // Unparented so the spawner survives this object. With a spawnInterval of 0.5 and 3
            // minions, the timed destroy below fires after 2.5 seconds.
            _minionSpawner.transform.SetParent(null);

            // Lifetime covers every spawn interval plus one second; the count read here is the
            // configured one, which is set below.
            Destroy(_minionSpawner.gameObject, _minionSpawner.spawnInterval * _params.minionsSpawned + 1);

            _minionSpawner.owner = EntityId.Invalid;
            _minionSpawner.minionCount = _params.minionsSpawned;

            _minionSpawner.Activate(null);

            SendToEffect(_burstData);
            _PlayBurstFx();
        }
    }
}
