/*
 * Plays a local hit effect at fxSpawnLocation when the required DamageTrigger reports damage, at
 * most once per reloadTime seconds of scaled time.
 */
using UnityEngine;

namespace TalviNix.Utils
{
    [RequireComponent(typeof(DamageTrigger))]
    public class DamageTriggerEventFxHelper : MonoBehaviour
    {
        public float reloadTime = 0.5f;
        
        public Transform fxSpawnLocation;

        public GameFxAssetReference hit;
        
        DamageTrigger damageTrigger;

        GameFxManager.PlayFxData fxData;

        float reloadLeft;


        void Update()
        {
            if (reloadLeft > 0.0f)
            {
                // The countdown uses scaled time, so it pauses while the time scale is zero. With
                // reloadTime 0.5, hits at 0.0 and 0.3 s give one effect, and a hit at 0.6 s gives
                // another.
                reloadLeft -= Time.deltaTime;
            }
        }
        void Awake()
        {
            damageTrigger = GetComponent<DamageTrigger>();
            damageTrigger.DamageEvent += OnDamageEvent;
        }

        private void OnDestroy()
        {
            damageTrigger.DamageEvent -= OnDamageEvent;
        }

        bool OnDamageEvent(DamageTrigger damageTrigger, DamageReceiver damageReceiver, float damageDealt)
        {
            if (fxSpawnLocation != null)
            {
                if (reloadLeft > 0.0f)
                {
                    return false;
                }

                // The negated comparison means zero, negative and NaN damage all skip the effect.
                if (!(damageDealt > 0.0f))
                {
                    return false;
                }

                Vector3 spawnPoint = Vector3.zero;
                spawnPoint = fxSpawnLocation.position;

                int hitId;
                GameManagers.Fx.Play(FxTarget.Local, hit, new GameFxManager.PlayFxData(damageTrigger.Owner, spawnPoint), out hitId);

                reloadLeft = reloadTime;
            }

            return false;
        }
    }
}
