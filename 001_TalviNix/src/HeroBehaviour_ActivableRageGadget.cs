/*
 * Turns rage effects on while the hero's rage resource is full and off when it drops, using the
 * rage level of the selected Gadget_RageActivator. Each frame it also moves this object vertically
 * to follow the avatar's root bone.
 */
using UnityEngine;

namespace TalviNix
{
    public class HeroBehaviour_ActivableRageGadget : HeroBehaviour_Rage
    {
        private bool _rageActive;

        private float _initialRootPosHeight;

        private HeroRageLevel equivalentRageLevel;
        private Gadget_RageActivator selectedGadget;

        /// <summary>
        /// The setter acts only on a real change, so repeated full or not-full updates neither
        /// restart the effects nor replay the announcer.
        /// </summary>
        private bool RageActive
        {
            get { return _rageActive; }
            set
            {
                if (value == _rageActive)
                {
                    return;
                }

                _rageActive = value;

                if (value)
                {
                    ToggleRageFx(equivalentRageLevel);

                    // With no rage gadget selected, equivalentRageLevel keeps its default value;
                    // if that value is None, the effects call still runs but no announcer sound
                    // plays.
                    if (equivalentRageLevel != HeroRageLevel.None && value == true)
                        SoundManager.Play(SoundManager.AnnouncerEvent.HeroRage);

                }
                else
                {
                    ToggleRageFx(HeroRageLevel.None);
                }
            }
        }

        public override void Configure(PlayerParameters parameters)
        {
            base.Configure(parameters);

            HeroAvatar hero = _avatar as HeroAvatar;
            selectedGadget = hero.SelectableGadget as Gadget_RageActivator;

            if (selectedGadget != null)
            {
                equivalentRageLevel = selectedGadget.rageLevel;
            }

            // The root bone's height is recorded once at configure time; Update measures later
            // offsets from it.
            _initialRootPosHeight = _avatar.Geometry.rootBone.position.y;
        }

        private void Update()
        {
            // Example: a root bone at 1.0 when configured and at 1.3 now gives a local position of
            // (0, 0.3, 0).
            transform.localPosition = Vector3.up * (-_initialRootPosHeight + _avatar.Geometry.rootBone.position.y);
        }

        public override void ResourceChangedHandler(AvatarState.Resource resource, float previous, float current, float max)
        {
            if (resource != AvatarState.Resource.Rage) return;

            // Rage counts as active only at or above max; for example, 100 of 100 turns it on and
            // 99 of 100 turns it off.
            if (current >= max)
            {
                RageActive = true;
            }
            else
            {
                RageActive = false;
            }
        }
    }
}
