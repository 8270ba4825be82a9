/*
 * Gives the spear a heavy attack that is a held parry. An animator event opens the parry, which
 * slows movement and tells the weapon effect to start parrying; releasing the secondary attack in
 * phase 4 sends combo level 0 to end it. The effect reports charge level, parry success and life
 * steal back through ItemEffectEventHandler. Charge level drives the HUD ammo count, the weapon
 * flash colour and a hand lightning effect. Attack phase 0 stops both attacks and clears the
 * parry, and on the local player the controller's combo phase follows the attack phase.
 */
using System.Collections;
using UnityEngine;

namespace TalviNix
{
    public class HeroWeapon_Spear : HeroWeapon_Ranged
    {
        protected const string WEAPON_PARRY = "WeaponParry";

        [SpaceAttribute]
        public float                    shieldEnlargeTime  = 0.5f;
        public float                    shieldEnlargeRatio = 2.3f;

        public GameObject chargeIconPrefab;

        [Header("FX")]
        public GameFx parryActiveFx;
        public GameFx parrySuccessFx;
        public DigitalRuby.ThunderAndLightning.LightningBoltPathScriptBase handLighting;

        private bool _slowed;
        public bool Slowed
        {
            get => _slowed;
            set
            {
                // Speeds are multiplied when slowed and divided back when not. The equality guard
                // keeps the factor from being applied twice, e.g. MoveSpeed 6 with 0.5 goes to 3
                // and back to 6.
                if (_slowed == value) return;
                _slowed = value;
                if (_slowed)
                {
                    _controller.StrafeSpeed  *= _spearParam.movementSpeedMultiplier;
                    _controller.MoveSpeed    *= _spearParam.movementSpeedMultiplier;
                    _controller.ReverseSpeed *= _spearParam.movementSpeedMultiplier;
                }
                else
                {
                    _controller.StrafeSpeed  /= _spearParam.movementSpeedMultiplier;
                    _controller.MoveSpeed    /= _spearParam.movementSpeedMultiplier;
                    _controller.ReverseSpeed /= _spearParam.movementSpeedMultiplier;
                }
            }
        }
        private bool _parryActive;
        public bool ParryActive
        {
            get => _parryActive;
            protected set
            {
                // Only the local player changes parry state, so the slow and the start and end
                // commands come from that client alone.
                if (!_avatar.IsLocalPlayer) return;
                if (_parryActive == value) return;
                Slowed = value;
                _parryActive = value;
                _parryCommandEventData.commandId = value ? HeroWeaponEffect_Spear.c_parryStartReq : HeroWeaponEffect_Spear.c_parryEndReq;
                _avatar.TriggerItemEvent((int)AvatarItem.ItemEvent.EffectCommandId, id, _parryCommandEventData);
            }
        }
        public int ChargeLevel
        {
            get => _chargeLevel;
            protected set
            {
                if (_chargeLevel == value) return;
                _chargeLevel = value;
                // The HUD is fetched on the first change and given the charge icon prefab once. If
                // the avatar's HUD is of another type, nothing is shown and the lookup is tried
                // again on the next change.
                if (_hudAllStats == null)
                {
                    _hudAllStats = _avatar.Hud as HeroHud_AllStats;
                    if (_hudAllStats != null) _hudAllStats.ammoBarPrefab = chargeIconPrefab;
                }
                if (_hudAllStats) _hudAllStats.CurrentAmmo = _chargeLevel;
                if (_chargeLevel > 0)
                {
                    // Colour is sampled at level over max, e.g. 2 of 4 samples the gradient at
                    // 0.5. Hand lightning shows only from level 2 upward, tinted with that colour
                    // at full alpha.
                    var color = _spearParam.chargeGradient.Evaluate((float)_chargeLevel / _maxCharge);
                    _avatar.Geometry.AnimationEventHandler((int)HeroGeometry.AnimationEvent.ToggleWeaponFlash, HeroGeometry.WeaponFlashEventData.Create(color));
                    
                    if (_chargeLevel > 1)
                    {
                        handLighting.GlowTintColor = color.WithA(1);
                        handLighting.enabled = true;
                    }
                    else
                    {
                        handLighting.enabled = false;
                    }
                }
                else
                {
                    // Level 0 turns off both the lightning and the flash.
                    handLighting.enabled = false;
                    _avatar.Geometry.AnimationEventHandler((int)HeroGeometry.AnimationEvent.ToggleWeaponFlash, null);
                }
            }
        }

        public override bool WeaponFlash
        {
            get => base.WeaponFlash;
            // The setter is empty, so WeaponFlash assignments in this class change nothing; the
            // flash here follows ChargeLevel.
            set { }
        }

        #region ANIM_EVENTS
        public override void OnAnimatorEvent(string name)
        {
            base.OnAnimatorEvent(name);
            // The parry opens only when the WEAPON_PARRY event arrives during a heavy attack.
            if (name == WEAPON_PARRY && _heavyAttack)
            {
                WeaponFlash = true;
                ParryActive = true;
                parryActiveFx.PlayFx();
            }
        }
        #endregion

        void Update()
        {
            
        }
        protected override void _OnAttackPhaseChanged(int phase)
        {
            base._OnAttackPhaseChanged(phase);
            // Unlike the javelin, the spear passes the attack phase on to the controller's combo
            // phase.
            if (_avatar.IsLocalPlayer) _controller.ComboPhase = phase;
            if (phase == 0)
            {
                StopAction((int)WeaponAction.HeavyAttack);
                StopAction((int)WeaponAction.Attack);
                parryActiveFx.StopFx();
                ParryActive = false;
                WeaponFlash = false;
                // The weapon is shown again unless the lute behaviour is playing.
                if (!_luteBeh.IsPlaying) WeaponGeometry?.gameObject.SetActive(true);
            }
        }

        public override void Setup(Avatar avatar)
        {
            base.Setup(avatar);
            _spearParam = Parameters as HeroWeaponParams_Spear;
            _luteBeh = avatar.GetBehaviour<HeroBehaviour_Lute>();
            _defaultShieldScale = _heroGeo.leftWeaponSlot.localScale;
            // With a custom projectile, the hand lightning is moved onto the right weapon slot and
            // its transform reset; it starts disabled either way.
            if (_heroGeo.CustomProjectile != null)
            {
                handLighting.transform.SetParent(_heroGeo.rightWeaponSlot);
                handLighting.transform.Defaults();
            }
            handLighting.enabled = false;
            // _maxCharge is the divisor for the gradient position in ChargeLevel.
            _maxCharge = _spearParam.chargeLevels;
        }
        
        public override bool IsActionPlaying(int actionId)
        {
            switch ((WeaponAction)actionId)
            {
                case WeaponAction.Attack:
                    // A light attack spans phases 1 and 2; phase 3 and later belong to the heavy
                    // attack.
                    return _localAttackPhase > 0 && _localAttackPhase < 3 && _attack;
                case WeaponAction.HeavyAttack:
                    return _localAttackPhase > 2 || _heavyAttack;
                default:
                    return base.IsActionPlaying(actionId);
            }
        }

        public override bool CanBeInterruptedBy(int actionId)
        {
            switch ((WeaponAction)actionId)
            {
                case WeaponAction.HeavyAttack:
                    // With any charge, a heavy attack cannot interrupt while a light attack is
                    // playing, so PlayAction's branch that stops a light attack runs only at
                    // charge level 0.
                    return (_chargeLevel == 0) ? base.CanBeInterruptedBy(actionId) : (!IsActionPlaying((int)WeaponAction.Attack) && base.CanBeInterruptedBy(actionId));
                case WeaponAction.AttackReset:
                case WeaponAction.HeavyAttackReset:
                    return false;
                case WeaponAction.Attack:
                    return (!_heavyAttack && base.CanBeInterruptedBy(actionId));
                default:
                    return base.CanBeInterruptedBy(actionId);
            }
        }

        public override void PlayAction(int actionId)
        {
            if (actionId == (int)WeaponAction.HeavyAttack && CanBeInterruptedBy(actionId) && IsActionPlaying((int)WeaponAction.Attack))
            {
                StopAction((int)WeaponAction.Attack);
            }
            base.PlayAction(actionId);
        }

        public override void StopAction(int actionId)
        {
            base.StopAction(actionId);
            if (actionId == (int)WeaponAction.HeavyAttack)
            {
                // Every heavy stop request clears the parry once base.StopAction has run.
                ParryActive = false;
            }
        }

        public override void ItemEffectEventHandler(int effectEvent, IEventData data)
        {
            switch (effectEvent)
            {
                case HeroWeaponEffect_Spear.c_lifeSteal:
                    {
                        // Life steal numbers are shown only on the local player, 10 units above
                        // this transform, typed as reflected damage.
                        if (!_avatar.IsLocalPlayer) return;
                        var intEventData = data as IntEventData;
                        if (_damageNumberFxData == null)
                            _damageNumberFxData = new GameFxManager.PlayFxData(_avatar.AvatarState.Id, new[] { transform.position }, null, new GameFxManager.DamageFxData(), -1);
                        // Reuse the class with minimal garbage collection
                        _damageNumberFxData.data[0] = transform.position + Vector3.up * 10;
                        _damageNumberFxData.dmgData.dmgType = (int)DamageType.REFLECTED;
                        _damageNumberFxData.dmgData.damage = intEventData.value;
                        GameManagers.Fx.Play(FxTarget.Local, (int)GameManagers.Fx.damageNumbers, _damageNumberFxData, out var fxId);
                        break;
                    }
                case HeroWeaponEffect_Spear.c_parrySuccessFeedback:
                {
                    // Parry success vibrates only the local player but plays the success fx on
                    // every instance.
                    if (_avatar.IsLocalPlayer) _inputFeedback?.PlayVibrationCurve(attackHitVibration.GetRandomCurve());
                    WeaponFlash = true;
                    parrySuccessFx.PlayFx();
                    break;
                }
                case HeroWeaponEffect_Spear.c_chargeLevel:
                {
                    var intEventData = data as IntEventData;
                    // The charge level from the effect goes through ChargeLevel, which updates the
                    // HUD, flash and lightning.
                    ChargeLevel = intEventData.value;
                    break;
                }
                default:
                    base.ItemEffectEventHandler(effectEvent, data);
                    break;
            }
        }

        protected override IEnumerator _HeavyAttackRoutine()
        {
            // Requests combo level 3. On the local player it then holds the parry until phase 4 is
            // reached and the secondary attack is released, and sends level 0 to leave it.
            _avatar.TriggerAnimationEvent((int)HeroGeometry.AnimationEvent.ComboLevel, IntEventData.Create(3));
            yield return new WaitUntil(()=> _localAttackPhase != 0);
            if (_avatar.IsLocalPlayer)
            {
                yield return new WaitUntil(()=> _localAttackPhase == 4);
                yield return new WaitUntil(()=> !_controller.SecondaryAttack);
                _avatar.TriggerAnimationEvent((int)HeroGeometry.AnimationEvent.ComboLevel, IntEventData.Create(0));
            }

            // Wait until attack stance is over to end action.
            yield return new WaitUntil(()=> _localAttackPhase == 0);
            StopAction((int)WeaponAction.HeavyAttack);
        }
        
        private int _chargeLevel;
        private int _maxCharge;
        private float _currentShieldScale;
        private HeroHud_AllStats _hudAllStats;
        private AvatarItem.EffectCommandEventData _parryCommandEventData = new AvatarItem.EffectCommandEventData();
        private HeroWeaponParams_Spear _spearParam;
        private Vector3 _defaultShieldScale;
        private Coroutine _shieldEnlargeRoutine;
        private HeroBehaviour_Lute _luteBeh;
        private GameFxManager.PlayFxData _damageNumberFxData;
    }
}
