/*
 * Player-owned melee minion that tints itself in its owner's colour and picks its melee target
 * from damage events. On the master it subscribes to the owner's hero weapon effect, so any
 * positive hit the hero lands redirects the minion to that victim, and it unsubscribes in
 * OnDestroy. Damage the minion takes also retargets it onto the attacker. During the
 * boss-versus-vikings intro mode that damage is scaled by the parameters' multiplier. On slaves it
 * caches its parameters and geometry and applies the owner's colour.
 */
using TalviNix.Utils;
using UnityEngine;

namespace TalviNix
{
    //----------------------------------------------------------------------------------------------
    public class TigerMinion : Minion, IColorable
    {
        //--- Public properties ---------------------------------------------------------------------
        [HideInInspector]
        public TigerMinionGeometry minionGeometry;

        //--- Private vars. -------------------------------------------------------------------------
        private TigerMinionParameters _tigerParams;
        private BossVsVikingsIntroMode _introMode;
        private HeroWeaponEffect _weaponEffect;
        private Color colorableColor;

        //--- Properties ----------------------------------------------------------------------------
        public Color ColorableColor
        {
            get { return colorableColor; }
            set
            {
                colorableColor = value;

                if (minionGeometry != null)
                {
                    minionGeometry.playerColorMaterialHelper.ColorSetup(colorableColor);
                }
                else
                {
                    // Geometry may not be cached yet when the colour is set, so it is fetched
                    // here; if it still isn't a TigerMinionGeometry, the colour is only stored.
                    minionGeometry = Geometry as TigerMinionGeometry;
                    if(minionGeometry != null)
                    {
                        minionGeometry.playerColorMaterialHelper.ColorSetup(colorableColor);
                    }
                }
            }
        }

        //--- Overrides -----------------------------------------------------------------------------
        public override void OnStartMaster()
        {
            base.OnStartMaster();

            NavAgent.autoBraking = false;

            // Null unless the current match mode is the intro mode; OnReceiveDamage uses that to
            // decide whether to scale damage.
            _introMode = GameManagers.Match.Mode as BossVsVikingsIntroMode;

            // Look for active hero weapon effect to listen to damage events
            _weaponEffect = AvatarItemEffect.Instances.Find(i => i.AvatarState.Id == ownerId && i.itemId == ((HeroAvatar)i.AvatarState.avatar).Weapon.id) as HeroWeaponEffect;
            if (_weaponEffect != null)
            {
                // Paired with the removal in OnDestroy so the effect stops calling into a
                // destroyed minion.
                _weaponEffect.OnDamageEventRelay += _OnHeroWeaponDamage;
            }
        }

        public override void OnStartSlave()
        {
            base.OnStartSlave();
            _tigerParams = this.Parameters as TigerMinionParameters;
            minionGeometry = Geometry as TigerMinionGeometry;

            PlayerEntity player = PlayerEntity.GetPlayerEntity(ownerId);
            if(player)
            {
                ColorableColor = player.character.RoomPlayer.Description.color;
            }
        }

        protected override void OnDestroyActor()
        {
            base.OnDestroyActor();
            State = States.Dead;
        }

        public override float OnReceiveDamage(EntityId owner, float value, DamageType type, HeroRageLevel rageLevel = HeroRageLevel.None)
        {
            float Multiplier = 1;

            // boss intro damage multiplier
            if (_introMode != null)
            {
                // With no boss player present the parameters' multiplier applies, e.g. the default
                // 4 turns a 10-point hit into 40; once a boss player exists, damage passes
                // unchanged.
                Multiplier = PlayerEntity.bossPlayer != null ? 1 : _tigerParams.minionDamageTakenMultiplier;
            }

            ((PlayerOwnedMeleeMinionAttack)_minionAttack).TargetEntity(owner, false);
            return base.OnReceiveDamage(owner, Multiplier * value, type, rageLevel);
        }

        //--- Callbacks -----------------------------------------------------------------------------
        private void _OnHeroWeaponDamage(DamageTrigger trigger, DamageReceiver recveiver, float damage, float rage)
        {
            // Only hits that reach a receiver and deal positive damage redirect the minion to that
            // receiver's owner.
            if(recveiver != null && damage > 0)
            {
                ((PlayerOwnedMeleeMinionAttack)_minionAttack).TargetEntity(recveiver.OwnerId, true);
            }
        }

        //--- Protected methods ---------------------------------------------------------------------
        protected override void _SetupAttackTarget()
        {
            _actorAttackTarget = GetComponent<ActorAttackTarget>();
            if (_actorAttackTarget != null)
            {
                _actorAttackTarget.Setup(this, DmgReceiver);
            }
        }

        protected override void OnDestroy()
        {
            if (_weaponEffect != null)
            {
                _weaponEffect.OnDamageEventRelay -= _OnHeroWeaponDamage;
            }

            base.OnDestroy();
        }
    }
}
