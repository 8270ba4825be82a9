/*
 * Master-side base for boss gadget effects, which runs each gadget's cooldown on one of two
 * BossAvatarState slots. Setup resolves the parameters, and assigning Resource picks the primary
 * or secondary slot, computes its maximum and fills it. Update ticks the chosen slot down unless
 * IsUnderUse pins it at the maximum. EffectCommandHandler turns start and stop commands into
 * TriggerEffect and HaltEffect, and TriggerEffect counts the use, lengthens the next cooldown and
 * spends rage.
 */
using UnityEngine;

namespace TalviNix
{
    public abstract class BossGadgetEffect_Base : GadgetEffect
    {
        /// <summary>
        /// These values are sent as ints, so start is 0, r_start 1, stop 2, r_stop 3, r_refresh 4
        /// and refresh 5. BossGadget_Base sends start and the client gadgets switch on the r_
        /// values, so the order must stay the same on both sides.
        /// </summary>
        public enum GadgetActions
        {
            start,
            r_start,
            stop,
            r_stop,
            r_refresh,
            refresh,
        }

        protected int _activationCount;
        protected AvatarState.Resource _resource;
        protected BossGadgetParams _config;
        protected BossAvatarState _bAS;
        protected BossParameters _bossParams;

        /// <summary>
        /// Ready only when the selected slot has reached zero; any other resource reports false.
        /// </summary>
        public virtual bool CanBeUsed
        {
            get
            {
                switch (_resource)
                {
                    case AvatarState.Resource.Cooldown_Extra_0:
                        if (_bAS.PrimaryGadgetCd <= 0f) return true;
                        break;
                    case AvatarState.Resource.Cooldown_Extra_1:
                        if (_bAS.SecondaryGadgetCd <= 0f) return true;
                        break;
                }
                return false;
            }
        }
        public virtual bool IsUnderUse { get; protected set; }

        public virtual int ActivationCount
        {
            get
            {
                return _activationCount;
            }
            set
            {
                _activationCount = value;
            }
        }
        public virtual AvatarState.Resource Resource
        {
            get { return _resource; }
            // Values other than Cooldown_Extra_0 and Cooldown_Extra_1 are ignored and leave the
            // previous slot in place.
            protected set
            {
                switch (value)
                {
                    case AvatarState.Resource.Cooldown_Extra_0:
                    case AvatarState.Resource.Cooldown_Extra_1:
                        _resource = value;
                        RefreshMaxCooldown();
                        ResetCooldownToMax();
                        break;
                }
            }
        }

        protected virtual void Update()
        {
            if (AvatarState == null || !AvatarState.isMaster)
                return;

            if (_ownerState.CurrentState == AvatarState.State.Dead || GameManagers.Match == null || GameManagers.Match.GetState() !=  MatchManager.State.PLAY)
                return;

            // Holding the slot at its maximum while the effect is in use means the countdown only
            // begins after the effect ends.
            if (IsUnderUse)
            {
                ResetCooldownToMax();
            }
            else
            {
                switch (_resource)
                {
                    case AvatarState.Resource.Cooldown_Extra_0:
                        _bAS.PrimaryGadgetCd = Mathf.Clamp(_bAS.PrimaryGadgetCd - Time.deltaTime, 0.0f, _bAS._maxPrimaryGadgetCd);
                        break;
                    case AvatarState.Resource.Cooldown_Extra_1:
                        _bAS.SecondaryGadgetCd = Mathf.Clamp(_bAS.SecondaryGadgetCd - Time.deltaTime, 0.0f, _bAS._maxSecondaryGadgetCd);
                        break;
                }
            }
        }

        public override void Setup(AvatarState owner, int itemId, string paramsKey)
        {
            base.Setup(owner, itemId, paramsKey);

            // An empty key keeps the parameters set by the base Setup.
            if (!string.IsNullOrEmpty(paramsKey))
            {
                _parameters = MatchMode.Parameters.GetBossGadget(paramsKey);
            }
            _bAS = AvatarState as BossAvatarState;
            _bossParams = GameManagers.Avatars.GetParameters(PlayerFaction.BOSS, AvatarState.player.character.Description.avatarId) as BossParameters;

            // The parameters must be BossGadgetParams; otherwise _config is null and reading
            // cooldownType throws.
            _config = _parameters as BossGadgetParams;
            Resource = _config.cooldownType;
        }


        public override void EffectCommandHandler(AvatarItem.EffectCommandEventData data)
        {
            if (data.commandId == (int)GadgetActions.start)
            {
                // A start is dropped while the slot is still cooling down or while the effect is
                // already running.
                if (!CanBeUsed || IsUnderUse)
                    return;

                TriggerEffect();
            }
            else if (data.commandId == (int)GadgetActions.stop)
            {
                if (!IsUnderUse)
                    return;

                HaltEffect();
            }
        }

        public virtual void TriggerEffect()
        {
            // The count is raised before RefreshMaxCooldown, so the first use already gets the
            // longer cooldown. Rage is subtracted here without a floor; BossGadget_Base.CanBeUsed
            // checks that the boss can pay before it sends the start command.
            ActivationCount++;
            RefreshMaxCooldown();
            ResetCooldownToMax();
            _bAS.RagePoints -= ((BossGadgetParams)_parameters).rageCost;
        }

        public virtual void HaltEffect()
        {

        }

        protected void RefreshMaxCooldown()
        {
            switch (_resource)
            {
                case AvatarState.Resource.Cooldown_Extra_0:
                    // The cooldown grows linearly with uses: an initialCooldown of 10 and a
                    // multiplier of 0.5 give 10 at a count of 0, 15 after one use and 20 after
                    // two.
                    _bAS._maxPrimaryGadgetCd = _config.initialCooldown + _config.initialCooldown * _config.subsequentCooldownMultiplier * _activationCount;
                    break;
                case AvatarState.Resource.Cooldown_Extra_1:
                    _bAS._maxSecondaryGadgetCd = _config.initialCooldown + _config.initialCooldown * _config.subsequentCooldownMultiplier * _activationCount;
                    break;
            }
        }

        protected void ResetCooldownToMax()
        {
            switch (_resource)
            {
                case AvatarState.Resource.Cooldown_Extra_0:
                    _bAS.PrimaryGadgetCd = _bAS._maxPrimaryGadgetCd;
                    break;
                case AvatarState.Resource.Cooldown_Extra_1:
                    _bAS.SecondaryGadgetCd = _bAS._maxSecondaryGadgetCd;
                    break;
            }
        }
    }
}
