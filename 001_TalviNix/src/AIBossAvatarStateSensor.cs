/*
 * Copies the boss avatar's ability readiness and state into AI properties on each evaluation.
 * Initialize resolves the boss controller and avatar state from the agent's owner and seeds the
 * health sample. Evaluate then writes each assigned property and derives a health-loss rate from
 * periodic hit point samples.
 */
using UnityEngine;

namespace TalviNix
{
	public class AIBossAvatarStateSensor : AISensor
	{
		[Header("Properties")]
	    public AIBoolProperty UseRage;
	    public AIBoolProperty IsUsingRage;
	    public AIBoolProperty UsePrimaryGadget;
	    public AIBoolProperty UseSecondaryGadget;
	    public AIBoolProperty UseMapHazard;
	    public AIIntProperty  ModifiersCount;
	    public AIFloatProperty HealthLostPerSecond;
	    public AIBoolProperty BossUpgraded;

	    [Header("Settings")]
	    public float hpSamplingInterval = 1.0f;
	    
		private BossAvatarState _avatarState;
		private BossController _controller;
		
		/// <summary>
		/// Time of the previous sample; the rate is recomputed once more than hpSamplingInterval
		/// has passed since it.
		/// </summary>
		private float _lastHPSampleTime;
		/// <summary>
		/// Hit points at the previous sample, subtracted from the current hit points to get the
		/// loss.
		/// </summary>
		private float _lastHP;

		public override void Initialize()
		{
			base.Initialize();

			if (Agent.Owner)
			{
				_controller = Agent.Owner.GetComponent<BossController>();
				_avatarState = _controller.AvatarState as BossAvatarState;
				// Seeding with the current hit points stops the first sample from counting the
				// whole health pool as lost.
				_lastHP = _avatarState.HitPoints;
			}
		}

		public override void Evaluate()
		{
			base.Evaluate();

            if (_avatarState)
            {
                BossAvatar avatar = _avatarState.avatar as BossAvatar;
                // Each property is tested for assignment before use, so property slots left unset
                // are skipped instead of written.
                if (UseRage)
                {
                    BossWeapon weapon = avatar.Weapon as BossWeapon;
                    UseRage.Value = weapon.CanUseSpecialAttack;
                }
                if (IsUsingRage)
                {
                    BossWeapon weapon = avatar.Weapon as BossWeapon;
                    IsUsingRage.Value = weapon.IsActionPlaying((int)BossWeapon.WeaponAction.SpecialAttack);
                }
                if (UsePrimaryGadget)
                {
                    UsePrimaryGadget.Value = avatar.PrimaryGadget.CanBeUsed;
                }
                if (UseSecondaryGadget)
                {
                    UseSecondaryGadget.Value = avatar.SecondaryGadget.CanBeUsed;
                }
                if (UseMapHazard)
                {
                    UseMapHazard.Value = avatar.HazardActivator.CanBeUsed;
                }
                if (ModifiersCount)
                {
                    ModifiersCount.Value = _avatarState.ModifierStack.ModifiersCount;
                }
                if(BossUpgraded)
                {
                    BossUpgraded.Value = _avatarState.Upgraded;
                }

                if (HealthLostPerSecond)
                {
                    float now = Time.time;
                    // The rate only changes when a sample is taken, so it holds between samples.
                    // It divides by the configured interval, not the measured elapsed time.
                    // Example: with an interval of 1, hit points going from 100 to 85 give 15 per
                    // second; healing makes the difference negative and Max clamps the result to
                    // 0.
                    if (now - _lastHPSampleTime > hpSamplingInterval)
                    {
                        float diff = _lastHP - _avatarState.HitPoints;
                        HealthLostPerSecond.Value = Mathf.Max(0.0f, diff / hpSamplingInterval);
                        _lastHPSampleTime = now;
                        _lastHP = _avatarState.HitPoints;
                    }
                }
            }
		}
	}
}
