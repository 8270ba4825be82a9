/*
 * Teleports a player whose collider carries the target tag to the destination, wrapped in optional
 * camera fades. The coroutine invokes onTeleport, turns on fast camera tracking, plays the enter
 * fade and waits for it, then moves the hero. It raises the global event halfway through the
 * teleport and then plays the exit fade.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Rendering.PostProcessing;

using TalviNix;
using TalviNix.Game;

public class PlayerTeleportTrigger : MonoBehaviour
{
    public string               targetTag = "Player";
    public string               globalEventName = "FarTeleportation";
    public Transform            destination;
    public UnityEvent           onTeleport;

    public FadeToColorPostEffectSettings    enterFade;
    public FadeToColorPostEffectSettings    exitFade;

    private void OnTriggerEnter(Collider other)
    {
        if(other.CompareTag(targetTag))
        {
            PlayerCollision playerColl = other.GetComponent<PlayerCollision>();
            // The avatar state owning the collider is passed on, and the teleport step casts it to
            // HeroAvatarState.
            StartCoroutine(_Teleport(playerColl.owner));
        }
    }

    IEnumerator _Teleport(AvatarState playerState)
    {
        onTeleport.Invoke();

        if (GameCamera.instance)
        {
            GameCamera.instance.FastTracking = true;

            if (enterFade)
            {
                var postEffect = GameCamera.instance.Cam.GetComponent<FadeToColorPostEffect>();
                if (postEffect)
                {
                    postEffect.Play(enterFade);
                }
            }
        }

        // Without an enter fade the wait is zero seconds.
        yield return new WaitForSeconds(enterFade ? enterFade.time : 0f);

        (playerState as HeroAvatarState).Teleport(playerState.transform.position, destination.position);

        // Example: an enter fade of 0.5 s and a teleportTime of 1 s raise the global event about 1
        // s after entry.
        HeroBehaviour_Teleport tpBehaviour = playerState.avatar.GetBehaviour<HeroBehaviour_Teleport>();

        // wait for half of the teleportation before raising the global event
        yield return new WaitForSeconds(tpBehaviour.teleportTime * 0.5f);

        if(GameManagers.Events != null)
        {
            GameManagers.Events.Trigger("GEnc", new StringEventData(globalEventName));
        }

        if (GameCamera.instance && exitFade)
        {
            var postEffect = GameCamera.instance.Cam.GetComponent<FadeToColorPostEffect>();
            if (postEffect)
            {
                postEffect.Play(exitFade);
            }

            yield return new WaitForSeconds(exitFade.time);
            // Fast tracking is switched back off only here, after the exit fade has finished.
            GameCamera.instance.FastTracking = false;
        }

    }
}
