/*
 * Runs the boss upgrade: unless flagged silent, it first fires announcer lines and camera and
 * controller feedback. It then freezes the local player's controller, lets the master disable
 * colliders and block modifiers, and swaps the avatar's geometry for the upgraded one. After that
 * it waits out the upgrade duration, optionally turning to face the camera first. When the wait
 * ends, the weapon is marked upgraded and Stop reverses the freezes, using the same local-player
 * and master checks as the routine.
 */
using System.Collections;
using Rewired;
using UnityEngine;

namespace TalviNix
{
    public class BossBehaviour_Upgrade : AvatarBehaviour
    {
        #region Private Attributes

        /// <summary>
        /// Shared payload for the BlockModifiers item event; its first id is set to 1 when the
        /// upgrade starts and back to 0 in Stop.
        /// </summary>
        private AvatarItem.EffectParamsEventData _effectParamsData = new AvatarItem.EffectParamsEventData(1, 0);

        #endregion

        #region Public Attributes

        [Header("Shakes")]
        public CurveSet controllerVibration;
        public CurveSet cameraShake;
        public AnimationCurve faceCameraCurve;
        public GameFxAssetReference upgrade;

        [Header("Collision")]
        public bool disableColliders = true;

        [Header("Face Camera")]
        public float faceCameraDuration = 1.0f;

        #endregion

        #region Private Attributes

        private BossParameters _parameters;
        private InputFeedback _inputFeedback;

        /// <summary>
        /// Kept between runs: when the event data is not a BoolEventData, the previous value is
        /// reused.
        /// </summary>
        private bool _silentUpgrade;

        #endregion

        #region Avatar Overrides

        public override void Setup(Avatar owner)
        {
            base.Setup(owner);
            _parameters = owner.PlayerCharacter.Parameters as BossParameters;

            if (owner.IsLocalPlayer)
            {
                // Feedback only exists for the local player; elsewhere this stays null and the
                // vibration step is skipped.
                _inputFeedback = BossController.instance.GetComponent<InputFeedback>();
            }
        }

        public override bool CanBeOverridenBy(int eventId)
        {
            // No event is allowed to override an upgrade; it ends through the Stop call at the end
            // of its routine.
            return false;
        }

        public override void Override(int eventId)
        {
            base.Override(eventId);
        }

        public override void Play(IEventData data)
        {
            base.Play(data);

        }

        public override void Stop()
        {
            base.Stop();

            if (_avatar.IsLocalPlayer && BossController.instance != null)
            {
                // These decrements match the increments made in the routine, so any other
                // disablers still active keep their hold on the controller.
                BossController.instance.RotationDisablers--;
                BossController.instance.overrideRotation = false;
                BossController.instance.MovementDisablers--;
                BossController.instance.SendAvatarEvents = true;
                BossController.instance.Cursor.input = true;
            }

            if (_avatar.AvatarState.isMaster)
            {
                if (_parameters.upgradeDisablesColliders)
                {
                    _avatar.AvatarState.ToggleColliders(true);
                }

                _effectParamsData.ids[0] = 0;
                _avatar.TriggerItemEvent((int)AvatarItem.ItemEvent.BlockModifiers, -1, _effectParamsData);
            }
        }

        #endregion

        #region Behaviour Routine

        protected override IEnumerator _BehaviourRoutine(IEventData data)
        {
            if (data is BoolEventData b)
            {
                _silentUpgrade = b.value;
            }

            // A silent upgrade skips the announcer, camera and vibration feedback but still swaps
            // geometry and freezes control.
            if (!_silentUpgrade)
            {
                SoundManager.Play(SoundManager.AnnouncerEvent.BossUpgrade);
                SoundManager.Play(SoundManager.AnnouncerEvent.SecondStage);

                if ((bool)GameCamera.instance)
                {
                    if (cameraShake != null) GameCamera.instance.Shake(cameraShake.GetCurve());
                    GameCamera.instance.PlayEvent(GameCamera.GameCameraEvent.BossUpgrade);
                }

                if (controllerVibration != null && _inputFeedback)
                {
                    _inputFeedback.PlayVibrationCurve(controllerVibration.GetCurve());
                }
            }

            if (_avatar.IsLocalPlayer)
            {
                BossController.instance.Cursor.input = false;
                BossController.instance.RotationDisablers++;
                BossController.instance.MovementDisablers++;
                BossController.instance.SendAvatarEvents = false;
                // Zeroing both velocities stops any drift while movement and rotation are
                // disabled.
                BossController.instance.MyRigidbody.velocity = Vector3.zero;
                BossController.instance.MyRigidbody.angularVelocity = Vector3.zero;
            }

            if (_avatar.AvatarState.isMaster)
            {
                if (_parameters.upgradeDisablesColliders)
                {
                    _avatar.AvatarState.ToggleColliders(false);
                }

                _effectParamsData.ids[0] = 1;
                _avatar.TriggerItemEvent((int)AvatarItem.ItemEvent.BlockModifiers, -1, _effectParamsData);
            }


            int fxId;
            var fxData = new GameFxManager.PlayFxData(_avatar.AvatarState.Id, new Vector3[] { transform.position, transform.forward });
            GameManagers.Fx.Play(FxTarget.Local, (int)upgrade, fxData, out fxId, transform);

            // The old geometry is kept until the new one is created, set up with the boss config
            // and told about the previous geometry and the silent flag; only then is it destroyed.
            var currGeometry = _avatar.Geometry as BossGeometry;
            var config = (_avatar as BossAvatar).Config;
            _avatar.Geometry = AvatarGeometry.CreateAndAttachGeometry((_avatar as BossAvatar).UpgradedGeometry, _avatar);
            _avatar.Geometry.Setup(config);
            (_avatar.Geometry as BossGeometry).OnGeometryChanged(currGeometry, _silentUpgrade);

            Destroy(currGeometry.gameObject);

            if (_avatar.IsLocalPlayer)
            {
                BossController.instance.overrideRotation = true;
                var initialRotation = BossController.instance.MyRigidbody.rotation;
                // The direction to the camera is flattened to Y 0 so the boss only turns around
                // the vertical axis.
                var targetRotation = Quaternion.LookRotation(((GameCamera.instance.transform.position - BossController.instance.transform.position)).WithY(0.0f));
                if (_parameters.upgradeFaceCamera)
                {
                    var time = 0.0f;
                    // Advances one physics step per iteration; afterwards the rotation is set
                    // exactly to the target, since the last evaluation may fall short of it.
                    while (time < faceCameraDuration)
                    {
                        var r = time / faceCameraDuration;
                        BossController.instance.SetRotation(Quaternion.Slerp(initialRotation, targetRotation, faceCameraCurve.Evaluate(r)));
                        time += Time.fixedDeltaTime;
                        yield return new WaitForFixedUpdate();
                    }
                    BossController.instance.SetRotation(targetRotation);

                    // The remaining wait keeps the total at upgradeDuration: with upgradeDuration
                    // 3 and faceCameraDuration 1, the boss turns for 1 second and then waits 2.
                    yield return new WaitForSeconds(_parameters.upgradeDuration - faceCameraDuration);
                }
                else
                {
                    yield return new WaitForSeconds(_parameters.upgradeDuration);
                }
            }
            else
            {
                yield return new WaitForSeconds(_parameters.upgradeDuration);
            }

            // The weapon is flagged as upgraded only after the full wait, just before control is
            // handed back.
            if ((bool)_avatar.Weapon)
            {
                (_avatar.Weapon as BossWeapon).IsUpgraded = true;
            }

            Stop();
        }

        #endregion
    }
}
