/*
 * A reach-this-spot objective. When assigned, it becomes a game camera target, enables its trigger
 * and spawns an effect. The first collider on a layer in playerMask to enter completes it and
 * swaps in a completion effect, which is destroyed after completedTime. Finishing removes the
 * camera target, disables the trigger and destroys the current effect.
 */
using System.Collections;
using UnityEngine;

namespace TalviNix {
    public class PlayerWaypoint : PlayerObjective, IGameCam {
        public Collider playerTrigger;
        public LayerMask playerMask;

        public GameObject fxPrefab;
        public GameObject completedFxPrefab;
        public float completedTime;

        private GameObject _fxInst;

        private void OnTriggerEnter(Collider other) {
            // Layer 8 maps to mask bit 256, so an entry counts only if that bit is set in
            // playerMask; any matching collider counts, not only the assigned player's.
            if (!IsFinished && (1 << other.gameObject.layer & playerMask) != 0) {
                // Setting IsCompleted runs _Finish, which destroys the current effect before
                // _Completed spawns the completion one.
                IsCompleted = true;
                StartCoroutine(_Completed());
            }
        }

        public Vector3 Position {
            get { return transform.position; }
        }

        public float Height {
            get { return playerTrigger.bounds.size.y; }
        }

        protected override void Awake() {
            base.Awake();

            playerTrigger.enabled = false;
        }

        private void OnDestroy() {
            if (_fxInst)
                Destroy(_fxInst);
        }

        protected override void _OnPlayerAssigned() {
            base._OnPlayerAssigned();

            if (GameCamera.instance) {
                GameCamera.instance.AddTarget(this);
            }

            playerTrigger.enabled = true;
            _SpawnFx(fxPrefab);
        }

        private IEnumerator _Completed() {
            _SpawnFx(completedFxPrefab);

            yield return new WaitForSeconds(completedTime);

            if (_fxInst) {
                Destroy(_fxInst);
            }
        }

        private void _SpawnFx(GameObject prefab) {
            if (!prefab) {
                return;
            }

            if (_fxInst) {
                Destroy(_fxInst);
            }
            _fxInst = Instantiate(prefab);
            _fxInst.transform.SetParent(transform, false);
        }

        protected override void _Finish() {
            base._Finish();

            if (GameCamera.instance) {
                GameCamera.instance.RemoveTarget(this);
            }
            playerTrigger.enabled = false;

            if (_fxInst) {
                Destroy(_fxInst);
            }
        }
    }
}
