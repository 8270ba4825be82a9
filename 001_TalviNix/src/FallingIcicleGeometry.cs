/*
 * Shows one icicle and relays its animator events to the FallingIcicleActor set as TargetObject.
 * It turns the Fall and Shatter commands into animator triggers and decal toggles. It also plays
 * the impact effects and camera shake. After shattering it detaches itself, sinks the body into
 * the ground and destroys its own GameObject.
 */
using System.Collections;
using UnityEngine;

namespace TalviNix
{
    public class FallingIcicleGeometry : ActorGeometry
    {
        [Header("References")]
        public Animator shardAnim;
        public Transform body;
        
        public GameFx impactFx;
        
        public GameObject impactDecal;
        public GameObject shatterDecal;

        public CurveSet impactCameraShake;

        [Header("Parameters")]
        public float sinkDepth = -5;

        /// <summary>
        /// Kept so that a second Shatter call restarts the sink instead of running two in parallel.
        /// </summary>
        Coroutine _bodyRaiseRoutine;

        AnimatorEventReceiver _animEvReceiver;

        FallingIcicleActor _TargetIcicle
        {
            get
            {
                return (FallingIcicleActor)TargetObject;
            }
        }

        protected override void Awake()
        {
            base.Awake();

            // shardAnim must carry an AnimatorEventReceiver; the Impact, BeginShatter and
            // EndShatter events arrive through it.
            _animEvReceiver = shardAnim.GetComponent<AnimatorEventReceiver>();
            _animEvReceiver.OnAnimatorEvent += _OnAnimEvent;

            shatterDecal.SetActive(false);
            impactDecal.SetActive(false);
        }

        private void _OnAnimEvent(string evName)
        {
            // Events that arrive before an actor is attached are dropped.
            if (TargetObject == null)
                return;
            
            switch (evName)
            {
                // The impact decal is shown from the start of the fall until impact, and the
                // shatter decal is shown from impact until the shatter begins.
                case "Impact":
                    _TargetIcicle.OnAnimImpact();
                    impactFx.PlayFx();
                    impactDecal.gameObject.SetActive(false);
                    
                    // The camera shake is optional; with no curve set, the shake is skipped.
                    if (impactCameraShake)
                    {
                        GameCamera.instance.Shake(impactCameraShake.GetRandomCurve());
                    }
                    
                    shatterDecal.gameObject.SetActive(true);
                    break;
                case "BeginShatter":
                    _TargetIcicle.OnAnimShatterStart();
                    shatterDecal.gameObject.SetActive(false);
                    break;
                case "EndShatter":
                    _TargetIcicle.OnAnimShatterEnd();
                    break;
                default:
                    break;
            }
        }
        
        /// <summary>
        /// Re-enables the animator before the Fall trigger, so the animator can start out disabled
        /// in the prefab.
        /// </summary>
        public void BaginFall()
        {
            shardAnim.enabled = true;
            shardAnim.SetTrigger("Fall");
            impactDecal.gameObject.SetActive(true);
        }

        /// <summary>
        /// Called for the shatter control event; the animator trigger and the sink start together.
        /// </summary>
        public void Shatter()
        {
            shardAnim.SetTrigger("Shatter");

            if (_bodyRaiseRoutine != null)
            {
                StopCoroutine(_bodyRaiseRoutine);
            }
            
            _bodyRaiseRoutine = StartCoroutine(_BodyRaiseRoutine());
        }
        
        private IEnumerator _BodyRaiseRoutine()
        {
            yield return _SinkRoutine();
        }
        
        protected IEnumerator _SinkRoutine()
        {
            // Unparenting means that later destroying the actor's object does not take this
            // geometry with it; it removes itself when the sink finishes.
            transform.SetParent(null);
            
            yield return new WaitForSeconds(_TargetIcicle.IcicleHazardParams.sinkDelay);
            
            var initialPos = body.position;
            
            // Math.Abs makes the sink always go downward, whatever the sign of sinkDepth; the
            // default of -5 moves the body 5 units down.
            var targetPos = body.position + Vector3.down * Mathf.Abs(sinkDepth);
            
            var time = 0.0f;
            
            // Linear sink over sinkTime seconds, for example with sinkTime 1 and time 0.5 the body
            // is 2.5 units down; a sinkTime of zero or less skips the loop.
            while (time < _TargetIcicle.IcicleHazardParams.sinkTime)
            {
                var t = time / _TargetIcicle.IcicleHazardParams.sinkTime;
                
                body.position = Vector3.Lerp(initialPos, targetPos, t);

                time += Time.deltaTime;
                
                yield return null;
            }
            
            // Snaps to the end position, because the last frame's t stays below 1.
            body.position = targetPos;
            
            Destroy(gameObject);
        }
    }
}
