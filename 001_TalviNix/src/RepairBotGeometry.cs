/*
 * Plays a repair bot's visuals. An animator event named "SpawnBarrel" makes the bot spawn a
 * barrel. PlayDeathFx triggers the death animation, then hides the model, leaves a death prefab
 * behind and destroys itself after deathFxTime.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace TalviNix
{
    public class RepairBotGeometry : MinionGeometry
    {
        [Header("Parameters")]
        public float               deathFxTime = 3f;
        
        public GameObject          deathPrefab;
        
        private AnimatorEventReceiver _evRec;

        protected override void Awake()
        {
            base.Awake();
            _evRec = minionAnimator.GetComponent<AnimatorEventReceiver>();
            _evRec.OnAnimatorEvent += OnAnimatorEvent;
        }
        
        private void OnAnimatorEvent(string evName)
        {
            if (evName.Equals("SpawnBarrel"))
            {
                (TargetObject as RepairBotMinion).SpawnBarrel();
            }
        }

        public void PlayDeathFx()
        {
            minionAnimator.SetTrigger("Death");
            StartCoroutine(_DeathRoutine());
        }

        private IEnumerator _DeathRoutine()
        {
            // One frame passes after the trigger before the model is hidden.
            yield return null;
            minionGeometry.SetActive(false);
            // Detached so the death effect outlives the bot actor.
            transform.SetParent(null);
            Instantiate(deathPrefab,transform).transform.Defaults(true);
            yield return new WaitForSeconds(deathFxTime);
            Destroy(gameObject);
        }
    }
}
