/*
 * Deactivates its GameObject deactivationTime seconds of scaled time, plus one more frame, after
 * each enable; enabling it again starts a fresh countdown.
 */
using System.Collections;
using UnityEngine;

namespace TalviNix.Utils
{
    public class AutoDisabler : MonoBehaviour
    {
        public float deactivationTime = 1.0f;

        private void OnEnable()
        {
            StartCoroutine(DeactivatorRoutine());
        }

        private IEnumerator DeactivatorRoutine()
        {
            yield return new WaitForSeconds(deactivationTime);
            yield return null;
            gameObject.SetActive(false);
        }
    }
}
