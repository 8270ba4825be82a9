/*
 * Calls a named method through SendMessage on the target, or on this object when none is set,
 * either at once or after a delay in seconds.
 */
using System.Collections;
using UnityEngine;

namespace TalviNix.Gameplay
{
    public class InvokeAction : Action
    {
        public string methodName;
        public float time;

        public override void Run()
        {
            // A nonzero delay first cancels any pending call, so only the latest Run's message is
            // sent.
            if (time != 0f)
            {
                Stop();
                StartCoroutine(_WaitSendMessage());
            }
            else
            {
                _SendMessage();
            }
        }

        public override void Stop()
        {
            base.Stop();
            StopAllCoroutines();
        }

        private IEnumerator _WaitSendMessage()
        {
            yield return new WaitForSeconds(time);

            _SendMessage();
        }

        private void _SendMessage()
        {
            // SendMessage reaches every MonoBehaviour on that object that has the method.
            if (target)
                target.SendMessage(methodName);
            else
                gameObject.SendMessage(methodName);
        }
    }
}
