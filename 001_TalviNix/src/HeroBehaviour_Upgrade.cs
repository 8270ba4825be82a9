/*
 * Morphs a hero into a larger, faster form and back. Setup records the local controller's move,
 * strafe and reverse speeds and the geometry's starting scale, looks up the config by the
 * parameters asset name, and shows the normal skin. Play swaps in the morphed skin, scales the
 * geometry and multiplies the speeds by the config. Stop reverses the visuals and restores the
 * speeds through RefreshConfigValues. The routine holds movement and rotation for transformTime,
 * and CanBeOverridenBy blocks attacks for that same time after activation.
 */
using System.Collections;
using TalviNix.Assets;
using TalviNix.Progression;
using TalviNix.Utils;
using UnityEngine;

namespace TalviNix
{
    public class HeroBehaviour_Upgrade : AvatarBehaviour
    {
        /// <summary>
        /// Names looked up in the geometry's TransformsCollection; a name that finds no transform
        /// leaves that skin as it is.
        /// </summary>
        public string normalSkin  = "NormalSkin";
        public string morphedSkin = "MorphedSkin";
        public string flameFx     = "FlameFx";

        /// <summary>
        /// Seconds the hero is held in place after Play, and also the wait before attacks may
        /// override it.
        /// </summary>
        public float transformTime = 1f;

        public DataAssetReference parameters;

        private Vector3 _initScale = Vector3.one;

        private HeroController _controller;
        private Transform       _upgradeTransform;
        
        private HeroParameters       _parameters;
        private AbilityItemParams_KnutUpgrade _config;
        
        private GeometryCustomizationHelper _cusHelper;
        private TransformsCollection _transCol;
        
        private GameFx _flameFx;
        
        private float _mvSpeed;
        private float _strafeSpeed;
        private float _revSpeed;
        
        /// <summary>
        /// Time.time of the last Play, compared against transformTime.
        /// </summary>
        private float _activationTime;

        public override void Setup(Avatar owner)
        {
            base.Setup(owner);
            
            if (owner.IsLocalPlayer)
            {
                _controller = HeroController.Get(owner.PlayerCharacter);
            }
            _upgradeTransform = owner.Geometry.transform;

            if (_controller != null)
            {
                // The speeds are read right after a refresh, the same call Stop uses to restore
                // them, so Play multiplies those refreshed values.
                _controller.RefreshConfigValues();
                _mvSpeed = _controller.MoveSpeed;
                _strafeSpeed = _controller.StrafeSpeed;
                _revSpeed = _controller.ReverseSpeed;
            }

            _initScale = _upgradeTransform.localScale;

            _cusHelper = _avatar.Geometry.GetComponent<GeometryCustomizationHelper>();

            // The config is found by the parameters asset's name, and it is null when that entry
            // is not AbilityItemParams_KnutUpgrade.
            _config = MatchMode.Parameters.GetHeroGadget(parameters.name) as AbilityItemParams_KnutUpgrade;

            _transCol = _avatar.Geometry.GetComponent<TransformsCollection>();
            _transCol.GetTransform(normalSkin)?.gameObject.SetActive(true);
            _transCol.GetTransform(morphedSkin)?.gameObject.SetActive(false);
        }
        
        public override void Configure(PlayerParameters parameters)
        {
            base.Configure(parameters);
            _parameters = parameters as HeroParameters;
        }

        public override bool CanBeOverridenBy(int eventId)
        {
            var id = (HeroAvatar.AvatarEvent) eventId;
            switch (id)
            {
                // Only allow these actions after a small delay, to preserve wind up
                case HeroAvatar.AvatarEvent.PrimaryAttack:
                case HeroAvatar.AvatarEvent.SecondaryAttack:
                case HeroAvatar.AvatarEvent.SpecialAttack:
                    // Example: with transformTime 1 and activation at 10.0, an attack at 10.6 is
                    // refused and one at 11.2 is allowed.
                    return Time.time - _activationTime > transformTime;
                
                // unpasable
                case HeroAvatar.AvatarEvent.Evade:
                case HeroAvatar.AvatarEvent.MegaDamage: return false;
            }

            return true;
        }

        public override void Override(int eventId)
        {
            base.Override(eventId);
        }
        
        public override void Stop()
        {
            base.Stop();
            _avatar.TriggerAnimationEvent((int) HeroGeometry.AnimationEvent.Ability, BoolEventData.c_False);
            _upgradeTransform.localScale = _initScale;
            _cusHelper?.HideAddedGeo(false);
            
            _transCol.GetTransform(normalSkin)?.gameObject.SetActive(true);
            _transCol.GetTransform(morphedSkin)?.gameObject.SetActive(false);

            if (_controller != null)
            {
                _controller.RefreshConfigValues();
            }
        }

        public override void Play(IEventData data)
        {
            base.Play(data);
            
            _avatar.TriggerAnimationEvent((int) HeroGeometry.AnimationEvent.Ability, BoolEventData.c_True);
            // Scaling from the scale saved at setup rather than the current one keeps repeated
            // plays from compounding.
            _upgradeTransform.localScale = _initScale * _config.sizeMultiplier;
            _cusHelper?.HideAddedGeo(true);
            
            _transCol.GetTransform(normalSkin)?.gameObject.SetActive(false);
            _transCol.GetTransform(morphedSkin)?.gameObject.SetActive(true);

            if (_controller)
            {
                // Example: a stored move speed of 5 with speedMultiplier 1.5 gives 7.5.
                _controller.MoveSpeed = _mvSpeed * _config.speedMultiplier;
                _controller.StrafeSpeed = _strafeSpeed * _config.speedMultiplier;
                _controller.ReverseSpeed = _revSpeed * _config.speedMultiplier;
            }

            _activationTime = Time.time;
        }
        
        protected override IEnumerator _BehaviourRoutine(IEventData data)
        {
            if (_controller)
            {
                // Movement and rotation are held for the wind-up and released after transformTime.
                _controller.MovementDisablingFlags++;
                _controller.RotationDisablingFlags++;
            }
            
            yield return new WaitForSeconds(transformTime);
            
            if (_controller)
            {
                _controller.MovementDisablingFlags--;
                _controller.RotationDisablingFlags--;
            }
        }
    }
}
