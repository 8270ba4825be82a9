/*
 * Player-owned skeleton minion that tints its geometry with the owner's colour and turns on
 * whoever damages it. On non-master instances, OnStartSlave strips the NavMeshAgent and
 * DamageReceiver and reloads the parameters from the match settings by name. After that it
 * resolves the geometry and applies the owner's colour. The ColorableColor setter stores the
 * colour and pushes it to the geometry's material helper. Incoming damage retargets the melee
 * attack at the attacker before the base damage handling runs.
 */
using TalviNix.Utils;
using UnityEngine;
using UnityEngine.AI;

namespace TalviNix
{
    public class HagSkeletonMinion : Minion, IColorable
    {
        [HideInInspector]
        public HagSkeletonMinionGeometry minionGeometry = null;

        Color colorableColor = default(Color);
        public Color ColorableColor
        {
            get
            {
                return colorableColor;
            }
            set
            {
                colorableColor = value;
                if(this.minionGeometry != null && this.minionGeometry.playerColorMaterialHelper)
                {
                    this.minionGeometry.playerColorMaterialHelper.ColorSetup(this.colorableColor);
                }
                else
                {
                    // The cached geometry may be missing or lack a helper, so it is read again
                    // from Geometry before one more try; if that fails too, only the stored colour
                    // is kept.
                    this.minionGeometry = this.Geometry as HagSkeletonMinionGeometry;
                    if(this.minionGeometry != null && this.minionGeometry.playerColorMaterialHelper)
                    {
                        this.minionGeometry.playerColorMaterialHelper.ColorSetup(this.colorableColor);
                    }
                }
            }
        }

        protected override void OnDestroyActor()
        {
            DmgReceiver.OnDamageReceivedCallback -= OnReceiveDamage;
            // Detaching the callback first keeps damage events from reaching this actor once it is
            // being destroyed.
            this.State = States.Dead;
        }

        public override void OnStartMaster()
        {
            base.OnStartMaster();
        }

        public override void OnStartSlave()
        {
            if(!isMaster)
            {
                this._agent = base.gameObject.GetComponent<NavMeshAgent>();
                GameObject.Destroy(this._agent);

                DamageReceiver dmgReceiver = base.GetComponent<DamageReceiver>();
                if(dmgReceiver)
                {
                    GameObject.Destroy(dmgReceiver);
                }

                this._parameters = MatchMode.Parameters.GetMinion(this.parameters.name);
            }

            this.minionGeometry = this.Geometry as HagSkeletonMinionGeometry;

            var owner = PlayerEntity.GetPlayerEntity(ownerId);
            if(owner)
            {
                // The colour comes from the owning player's room description; if no owner entity
                // is found, the colour stays at its default.
                this.ColorableColor = owner.character.RoomPlayer.Description.color;
            }
        }

        public override float OnReceiveDamage(EntityId owner, float value, DamageType type, HeroRageLevel rageLevel = HeroRageLevel.None)
        {
            (this._minionAttack as PlayerOwnedMeleeMinionAttack).TargetEntity(owner, false);

            return base.OnReceiveDamage(owner, value, type, rageLevel);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
        }

        protected override void _SetupAttackTarget()
        {
            // The attack target component is optional; when present it is bound to this minion and
            // its damage receiver.
            this._actorAttackTarget = GetComponent<ActorAttackTarget>();
            if(this._actorAttackTarget != null)
                this._actorAttackTarget.Setup(this, this.DmgReceiver);
        }
    }
}
