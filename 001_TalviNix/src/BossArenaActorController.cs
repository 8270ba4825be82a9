/*
 * Collects the IBossActivable components from a set of arena objects and reports whether every one
 * of them is ready, through IsUsable and the OnUsableStateChange callback. Start builds the list
 * and publishes the controller as Instance, which OnDestroy clears. Update polls readiness each
 * frame and flips IsUsable, and ActivateHazards plays all collected hazards at once.
 * BossActivationCd and ActivateHazards read the list that Start builds, so they must only run
 * after Start.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TalviNix
{
    public class BossArenaActorController : MonoBehaviour
    {
        [Header("References")]
        public GameObject[] bossActivableActors;

        public bool IsUsable
        {
            get; protected set;
        }

        public System.Action<bool> OnUsableStateChange;
        private List<IBossActivable> _bossActivables;

        public static BossArenaActorController Instance
        {
            get; protected set;
        }

        /// <summary>
        /// The longest cooldown among the hazards, never below 1: cooldowns of 0.5, 3 and 2 give 3,
        /// while all-short cooldowns or no hazards give 1.
        /// </summary>
        public float BossActivationCd
        {
            get
            {
                float max = 1.0f;
                for (int i = 0; i < _bossActivables.Count; i++)
                {
                    if (max < _bossActivables[i].GetBossCooldown())
                        max = _bossActivables[i].GetBossCooldown();
                }
                return max;
            }
        }

        protected virtual void Start()
        {
            _bossActivables = new List<IBossActivable>();
            for (int i = 0; i < bossActivableActors.Length; i++)
            {
                IBossActivable boss = bossActivableActors[i].GetComponent<IBossActivable>();
                // Objects without an IBossActivable component are skipped rather than stored as
                // null.
                if (boss != null)
                    _bossActivables.Add(boss);
            }

            Instance = this;
        }

        protected virtual void Update()
        {
            // IsUsable starts false, so the first frame in which all hazards are ready switches it
            // on and fires the callback; with an empty list that happens on the first Update.
            if (IsUsable)
            {
                for (int i = 0; i < _bossActivables.Count; i++)
                {
                    if (!_bossActivables[i].IsReadyToUse())
                    {
                        IsUsable = false;
                        if (OnUsableStateChange != null)
                            OnUsableStateChange(IsUsable);
                    }
                }
            }
            else
            {
                for (int i = 0; i < _bossActivables.Count; i++)
                {
                    if (!_bossActivables[i].IsReadyToUse())
                        return;
                }

                IsUsable = true;
                if (OnUsableStateChange != null)
                    OnUsableStateChange(IsUsable);
            }
        }

        protected virtual void OnDestroy()
        {
            Instance = null;
        }

        public void ActivateHazards()
        {
            for (int i = 0; i < _bossActivables.Count; i++)
            {
                _bossActivables[i].Play();
            }
        }
    }
}
