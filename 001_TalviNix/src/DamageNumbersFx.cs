/*
 * Shows a floating number for damage or healing, turned to face the local human player. PlayFx
 * takes the position either from an explicit point or from the target entity, turns the number
 * toward the player and restarts the coroutine. The coroutine takes its look from a
 * DamageNumbersType chosen by damage type and animates height, scale, alpha and forward drift from
 * curves. Its busy flag drives IsAvailable, and LateUpdate turns the facing child toward the
 * camera every frame.
 */
using System;
using System.Collections;
using TalviNix;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TalviNix {
    public class DamageNumbersFx : MonoBehaviour, IGameFx, IPoolable {
        [Header("References")]
        [SerializeField] TextMeshPro _textMesh;
        [SerializeField] Transform _facingTransform;
        [SerializeField] SpriteRenderer[] _extraSprites;

        [Header("Parameters")]
        public string resetEventName = "reset";
        [SerializeField] public DamageNumbersType[] damageNumbersTypes;

        [Serializable]
        public struct DamageNumbersType {
            public Color color;
            public AnimationCurve heightCurve;
            public AnimationCurve scaleCurve;
            public AnimationCurve alphaCurve;
            public AnimationCurve forwardCurve;
            public DamageType[] damageTypes;
            public string playEventName;
        }

        protected AnimatorEventReceiver _evRec;
        /// <summary>
        /// The coroutine sets this to the latest last-key time among the four curves, and
        /// AliveTimeOverride adds one second to it.
        /// </summary>
        float _maxT = 10f;
        private bool _fxBusy;
        private Coroutine _fxRoutine;
        private Transform _transform;

        public float AliveTimeOverride => _maxT + 1f;

        void Awake() {

            // The text stays hidden until a number is played.
            _textMesh.gameObject.SetActive(false);

            _evRec = GetComponent<AnimatorEventReceiver>();
            _transform = transform;
        }

        public bool PlayFx(GameFxManager.PlayFxData data) {
            // The reset event is sent even when the call later returns without playing.
            if (_evRec) {
                _evRec.AnimatorEvent(resetEventName);
            }

            if (data == null || data.dmgData == null) {
                return false;
            }

            PlayerEntity avatar = PlayerEntity.GetPlayerEntity(data.owner);

            if (avatar != null) {

                // Numbers are shown only to a local human player; for anyone else the call reports
                // success without showing anything.
                if (!avatar.AvatarState.avatar.IsLocalPlayer || !avatar.AvatarState.player.character.RoomPlayer.IsHuman()) {
                    return true;
                }

                // An explicit position in data[0] takes priority. The facing direction is
                // flattened onto the horizontal plane, and a zero vector keeps the current
                // rotation.
                if (data.data != null && data.data.Length != 0) {
                    _transform.position = data.data[0];
                    Vector3 dir = (-_transform.position + avatar.transform.position).WithY(0f);
                    _transform.rotation = dir != Vector3.zero ? Quaternion.LookRotation(dir, _transform.up) : _transform.rotation;
                    if (_fxRoutine != null) {
                        StopCoroutine(_fxRoutine);
                    }
                    // Heal damage gets a "+" prefix. Any running animation is stopped first, so
                    // each instance animates only one number at a time.
                    _fxRoutine = StartCoroutine(_FxRoutine(damageNumbersTypes[_GetDamageNumbersTypeIdx((DamageType)data.dmgData.dmgType)], data.dmgData.damage, data.dmgData.dmgType == (int)DamageType.Heal ? "+" : string.Empty));
                    return true;
                }

                AttackTarget target = null;
                var playerTargetId = new EntityId((uint)data.targetId);
                PlayerEntity playerTarget = PlayerEntity.GetPlayerEntity(playerTargetId);

                if (playerTarget == null) {
                    target = GameManagers.Targeting.GetAttackTargetById(playerTargetId);
                    if (target != null) {
                        _transform.position = target.transform.position;
                    }
                } else {
                    // For a player target, the number appears at three quarters of the avatar's
                    // height above its position; other targets use their own position.
                    _transform.position = playerTarget.AvatarState.transform.position + playerTarget.AvatarState.avatar.Geometry.height * Vector3.up * 0.75f;
                }

                if (playerTarget == null && target == null) {
                    return false;
                }

                Vector3 dirNew = (-_transform.position + avatar.transform.position);
                _transform.rotation = dirNew != Vector3.zero ? Quaternion.LookRotation(dirNew, transform.up) : _transform.rotation;
                if (_fxRoutine != null) {
                    StopCoroutine(_fxRoutine);
                }
                _fxRoutine = StartCoroutine(_FxRoutine(damageNumbersTypes[_GetDamageNumbersTypeIdx((DamageType)data.dmgData.dmgType)], data.dmgData.damage, data.dmgData.dmgType == (int)DamageType.Heal ? "+" : string.Empty));
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the first style whose list contains the type. Unmatched types fall back to the
        /// last style, so the array must not be empty.
        /// </summary>
        private int _GetDamageNumbersTypeIdx(DamageType damageType) {
            for (var i = 0; i < damageNumbersTypes.Length; i++) {
                var idx = Array.FindIndex(damageNumbersTypes[i].damageTypes, t => t == damageType);
                if (idx != -1) {
                    return i;
                }
            }
            return damageNumbersTypes.Length - 1;
        }

        /// <summary>
        /// LateUpdate runs after all Update calls, so the camera facing uses this frame's final
        /// positions.
        /// </summary>
        private void LateUpdate() {
            if (GameCamera.instance) {
                GameCamera.instance.FaceMe(_facingTransform);
            }
        }

        IEnumerator _FxRoutine(DamageNumbersType type, int damage, string prefix) {

            if (_evRec != null && !string.IsNullOrEmpty(type.playEventName)) {
                _evRec.AnimatorEvent(type.playEventName);
            }
            _textMesh.gameObject.SetActive(true);
            _fxBusy = true;
            _textMesh.text = prefix + damage.ToString();

            // The animation length is the latest last key among the four curves. For example, keys
            // ending at 0.8, 1.2, 1.0 and 0.5 give 1.2 seconds. Each curve needs at least one key.
            _maxT = Mathf.Max(type.heightCurve.keys[type.heightCurve.keys.Length - 1].time, type.scaleCurve.keys[type.scaleCurve.keys.Length - 1].time);
            _maxT = Mathf.Max(_maxT, type.alphaCurve.keys[type.alphaCurve.keys.Length - 1].time);
            _maxT = Mathf.Max(_maxT, type.forwardCurve.keys[type.forwardCurve.keys.Length - 1].time);

            // Forward drift is measured from the starting point each frame rather than added up
            // over frames.
            var fxStartPos = _transform.position;

            float t = 0f;

            _textMesh.gameObject.SetActive(true);
            while (t <= _maxT) {
                _facingTransform.localScale = Vector3.one * type.scaleCurve.Evaluate(t);
                _facingTransform.localPosition = Vector3.up * type.heightCurve.Evaluate(t);
                _textMesh.color = type.color.WithA(type.alphaCurve.Evaluate(t));
                _SetExtraSpritesAlpha(type.alphaCurve.Evaluate(t));
                _transform.position = fxStartPos + _transform.forward * type.forwardCurve.Evaluate(t);
                t += Time.deltaTime;
                yield return null;
            }

            _textMesh.gameObject.SetActive(false);
            // Clearing the busy flag lets the pool reuse this instance.
            _fxBusy = false;
            _textMesh.gameObject.SetActive(false);
        }

        private void _SetExtraSpritesAlpha(float alpha) {
            // Only sprites that are active in the hierarchy receive the fading alpha.
            for (int i = _extraSprites.Length - 1; i >= 0; i--) {
                if (_extraSprites[i].gameObject.activeInHierarchy) {
                    _extraSprites[i].color = _extraSprites[i].color.WithA(alpha);
                }
            }
        }

        public bool Command(GameFxManager.CommandFxData data) {
            return true;
        }

        public bool StopFx(GameFxManager.StopFxData data) {
            return true;
        }

        public bool IsAvailable() {
            return !_fxBusy;
        }
    }
}
