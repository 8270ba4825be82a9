/*
 * Visual side of the Corrupted Guardian. It fires the animator triggers for the special attacks
 * and turns the StompHit and AxeThrow animation events into calls on the owning actor, which
 * passes them on to the attack logic. In versus-boss matches the overhead lifebar is removed.
 */
using UnityEngine;

namespace TalviNix
{
    public class CorruptedGuardianGeometry : ValhallaMinionGeometry
    {
        public Transform healBulbTarget;

        protected override void Awake()
        {
            base.Awake();
            
            // Only applies when a lifebar is assigned and the match mode is a versus-boss mode.
            if (lifebar && GameManagers.Match.Mode is IMatchVersusBoss)
            {
                Destroy(lifebar.gameObject);
            }
        }

        #region Public Methods

        public void PlayStompAttack()
        {
            minionAnimator.SetTrigger("StompAttack");
        }

        public void PlayAxeAttack()
        {
            minionAnimator.SetTrigger("AxeAttack");
        }

        public void PlayBattleCry()
        {
            minionAnimator.SetTrigger("Shout");
        }

        /// <summary>
        /// Event names not handled here fall through to the base geometry. StompHit also plays the
        /// fall effect when one is set, even without a target object.
        /// </summary>
        protected override void _OnAnimatorEvent(string eventName)
        {
            switch (eventName)
            {
                case "StompHit":
                    if (TargetObject)
                    {
                        (TargetObject as CorruptedGuardianMinionActor).StompHit();
                    }

                    if (spawnFallFx)
                    {
                        spawnFallFx.PlayFx();
                    }
                    break;
                case "AxeThrow":
                    if (TargetObject)
                    {
                        (TargetObject as CorruptedGuardianMinionActor).ThrowAxe();
                    }
                    break;
                default:
                    base._OnAnimatorEvent(eventName);
                    break;
            }
        }


        #endregion
    }
}
