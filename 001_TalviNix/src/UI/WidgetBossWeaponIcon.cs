/*
 * HUD icon for one boss weapon action. It shows an active or inactive icon, runs an animator while
 * the action is usable, and fills a cooldown image while the action plays. It binds to the first
 * boss avatar state registered and caches its BossWeapon. Update then drives the icon from that
 * weapon each frame.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TalviNix.UI
{
    public class WidgetBossWeaponIcon : HUDWidget
    {
        public GameObject activeIcon;
        public GameObject inactiveIcon;
        public Animator anim;
        public BossWeapon.WeaponAction weaponAction;
        public Image cooldownIndicator;
		private BossAvatarState _bAS = null;
        private BossWeapon _bW;
        private bool _currentState = false;
        private float _attkCurDuration = 0;
        /// <summary>
        /// Integer part of the action time. The negative values c_unusableWeapon and c_usableWeapon
        /// mean the weapon cannot or can be used right now, and while the value is negative it is
        /// re-read every frame.
        /// </summary>
        private int _weaponCommand = 0;

        public const int c_unusableWeapon = -1;
        public const int c_usableWeapon = -2;

		public override void RegisterAvatarState(AvatarState state)
        {
            // Once a boss state is held, later registrations are ignored; non-boss states never
            // set it.
            if (_bAS != null)
                return;

			base.RegisterAvatarState(state);
			if (state.player.character.RoomPlayer.Faction == PlayerFaction.BOSS)
			{
				_bAS = state as BossAvatarState;
                _bW = state.avatar.Weapon as BossWeapon;
                _weaponCommand = (int)_GetWeaponActionTime();
            }
        }

		public override void UnregisterAvatarState(AvatarState state)
        {
			base.UnregisterAvatarState(state);
			if (state == _bAS)
			{
				_bAS = null;
			}
        }

		private void Update()
        {
			if (_bW == null)
				return;

            // Sentinel mode: an active icon turns inactive when the value reads c_unusableWeapon,
            // and an inactive icon turns active on c_usableWeapon. A non-negative value switches
            // to timing mode on the next frame.
            if (_weaponCommand < 0)
            {
                _weaponCommand = (int)_GetWeaponActionTime();
                if (_currentState)
                {
                    if (_weaponCommand == c_unusableWeapon)
                    {
                        _currentState = false;
                        inactiveIcon.SetActive(true);
                        activeIcon.SetActive(false);
                        anim.enabled = false;
                        _attkCurDuration = 0;
                        cooldownIndicator.fillAmount = 0;
                    }
                }
                else if (_weaponCommand == c_usableWeapon)
                {
                    _currentState = true;
                    inactiveIcon.SetActive(false);
                    activeIcon.SetActive(true);
                    anim.enabled = true;
                    _attkCurDuration = 0;
                    cooldownIndicator.fillAmount = 1;
                }
            }
            else
            {
                // Timing mode: the icon goes inactive as soon as the action starts playing, the
                // fill rises with elapsed time while it plays, and the icon returns to active once
                // it stops. Example: with an action time of 2, the fill is 0.25 after 0.5 seconds
                // of play.
                if (_currentState)
                {
                    if (_bW.IsActionPlaying((int)weaponAction))
                    {
                        _currentState = false;
                        inactiveIcon.SetActive(true);
                        activeIcon.SetActive(false);
                        anim.enabled = false;
                        _attkCurDuration = 0;
                        cooldownIndicator.fillAmount = 0;
                    }
                }
                else
                {
                    if (_bW.IsActionPlaying((int)weaponAction))
                    {
                        _attkCurDuration += Time.deltaTime;
                        cooldownIndicator.fillAmount = _attkCurDuration / _GetWeaponActionTime();
                    }
                    else
                    {
                        _currentState = true;
                        inactiveIcon.SetActive(false);
                        activeIcon.SetActive(true);
                        anim.enabled = true;
                        _attkCurDuration = 0;
                        cooldownIndicator.fillAmount = 1;
                    }
                }
            }
        }

        private float _GetWeaponActionTime()
        {
            switch (weaponAction)
            {
                case BossWeapon.WeaponAction.Attack:
                    return _bW.PrimaryAttackTime;
                case BossWeapon.WeaponAction.SecondaryAttack:
                    return _bW.SecondaryAttackTime;
                default:
                    // Any other action counts as lasting 1, so the fill equals the seconds
                    // elapsed.
                    return 1;
            }
        }
    }
}
