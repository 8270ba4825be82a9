/*
 * Plays one teleporter pad's effects. As a gate it starts gateFx and the play trigger and holds
 * them until Close. As a destination it runs a coroutine that plays, waits openAsDestinationTime
 * seconds and then stops.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace TalviNix
{
    public class UfoTeleporterPad : MonoBehaviour
    {
        public Animator animator;

        [Space]
        public GameFx gateFx;
        public GameFx destinationFx;

        [Space]
        public string playTrigger = "Play";
        public string stopTrigger = "Stop";

        [Space]
        public float openAsDestinationTime = 3f;

        public void SetGate()
        {
            if (gateFx != null)
                gateFx.PlayFx();

            animator.SetTrigger(playTrigger);
        }

        public void Close()
        {
            if (gateFx != null)
                gateFx.StopFx();

            animator.SetTrigger(stopTrigger);
        }

        public void SetDestination()
        {
            // Each call starts its own coroutine. If two calls come within openAsDestinationTime,
            // the first one's stop fires while the second is still waiting.
            StartCoroutine(DestinationRoutine());
        }

        IEnumerator DestinationRoutine()
        {
            if (destinationFx != null)
                destinationFx.PlayFx();

            animator.SetTrigger(playTrigger);
            yield return new WaitForSeconds(openAsDestinationTime);

            animator.SetTrigger(stopTrigger);
            if (destinationFx != null)
                destinationFx.StopFx();
        }
    }
}
