/*
 * Drives the visuals of the trap actor. A bomb model plays an animation whose "Explosion" event
 * swaps it for a randomly rotated wall, and the geometry also colors its lifebar, plays smoke, and
 * runs a death animation before self-destructing.
 */
using System;
using System.Collections;
using UnityEngine;

namespace TalviNix
{
    public class GanjaBombGeometry : ActorGeometry
    {
        [HeaderAttribute("References")]
        public GameObject wallObject;
        public GameObject bombObject;

        public GameFx smokeFx;
        public Animator bombAnimator;
        public Animator wallAnimator;
        public Lifebar lifebar;

        protected override void Awake()
        {
            base.Awake();
            wallObject.gameObject.SetActive(false);
            bombObject.gameObject.SetActive(true);
            // The wall gets a random integer yaw from 0 to 359 degrees.
            wallObject.transform.localRotation = Quaternion.Euler(0, UnityEngine.Random.Range(0, 360), 0);
        }

        protected override void Start()
        {
            base.Start();
            // The lifebar uses the owner's player color when the owner entity is found.
            PlayerEntity playerEntity = PlayerEntity.GetPlayerEntity(TargetObject.ownerId);
            if (playerEntity != null)
            {
                lifebar.SetColor(playerEntity.character.RoomPlayer.Description.color);
            }
            bombAnimator.GetComponent<AnimatorEventReceiver>().OnAnimatorEvent += AnimEvent;
        }

        private void AnimEvent(string evName)
        {
            if (evName.Equals("Explosion"))
            {
                // On the explosion frame, the wall replaces the bomb model.
                wallObject.gameObject.SetActive(true);
                bombObject.gameObject.SetActive(false);
            }
        }

        public void Erect()
        {
            // Starts the bomb animation; its "Explosion" event later reveals the wall.
            bombAnimator.SetTrigger("explode");
        }

        public void Smoke()
        {
            smokeFx.PlayFx(null);
        }

        public void Die(float time)
        {
            wallAnimator.SetTrigger("Destroyed");
            // Unparenting lets the geometry finish its destroy animation after the actor is
            // removed. It then destroys itself after the given time.
            _transform.SetParent(null);
            StartCoroutine(DeathRoutine(time));
        }
        private IEnumerator DeathRoutine(float time)
        {
            yield return new WaitForSeconds(time);
            Destroy(gameObject);
        }
    }
}
