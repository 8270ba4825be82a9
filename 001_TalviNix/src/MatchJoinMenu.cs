/*
 * Screen shown while joining a match. On failure it swaps the connecting view for a failure
 * message and notifies a listener after a delay. It also aborts the join when the player backs
 * out.
 */
using System;
using System.Collections;
using TalviNix.UI;
using UnityEngine;

namespace TalviNix
{
    public class MatchJoinMenu : SimpleMenu<MatchJoinMenu>
    {
        public GameObject connecting;
        public GameObject connectFailed;
        public float failWaitTime = 3f;

        public Action OnFailMessageEnd;

        public void Fail()
        {
            StartCoroutine(_WaitForFailRoutine());
        }

        public override void OnBackPressed()
        {
            Debug.Log("Aborting...");
            GameStateJoin.Abort();
            base.OnBackPressed();
        }

        private IEnumerator _WaitForFailRoutine()
        {
            connecting.SetActive(false);
            connectFailed.SetActive(true);

            // Real time is used, so the message stays up for failWaitTime seconds even when the
            // time scale is zero.
            yield return new WaitForSecondsRealtime(failWaitTime);

            if (OnFailMessageEnd != null)
            {
                OnFailMessageEnd();
            }
        }
    }
}
