/*
 * Flying minion of the fortress boss weapon that eats the boss's ranged minions to heal the boss.
 * Its attack component calls OnAttackGrabMinion, which broadcasts the bite event so the geometry
 * plays the grab animation. The grab animation's event is routed back through the geometry to this
 * actor and then to the attack, on the master only. A successful consume calls
 * OnAttackHealBossRequest, which broadcasts the heal event for effects and adds healPerChew to the
 * boss hit points.
 */
using UnityEngine;

namespace TalviNix
{
    public class FortressFlyingMinionActor : BaseMinion
    {
        /// <summary>
        /// Control-event ids sent through _controlEventsChannel; they must not clash with the base
        /// minion's ids.
        /// </summary>
        public const ushort e_beginBite = 10;
        public const ushort e_healBoss = 11;
        public GameFxAssetReference heal;
        public GameFxAssetReference pickup;
        GameFxManager.PlayFxData _bulbFxData;

        /// <summary>
        /// Caches the cast of Parameters; it stays null if Parameters is not a
        /// FortressFlyingMinionParameters.
        /// </summary>
        [HideInInspector] public FortressFlyingMinionParameters FlyingMinionParameters
        {
            get
            {
                if (_config != null)
                {
                    return _config;
                }

                _config = Parameters as FortressFlyingMinionParameters;
                
                return _config;
            }
        }

        /// <summary>
        /// Set only in OnStartMaster, so the heal in OnAttackHealBossRequest is applied only on the
        /// master.
        /// </summary>
        BossAvatarState _bAS;
        FortressFlyingMinionParameters _config;

        public override void OnStartMaster()
        {
            base.OnStartMaster();
            _bAS = PlayerEntity.bossPlayer.AvatarState as BossAvatarState;
        }
        public override void OnStartSlave()
        {
            base.OnStartSlave();
            // The single-element position array is reused for every heal effect, and slot 0 is
            // overwritten per event.
            _bulbFxData = new GameFxManager.PlayFxData(Id, new Vector3[1], null, new GameFxManager.DamageFxData());
        }

        protected override void _OnControlEvent(int eventId, IEventData data)
        {
            base._OnControlEvent(eventId, data);
            
            switch (eventId)
            {
                // Starts the grab animation, whose MinionGrab event later leads to the consume
                // check.
                case e_beginBite:
                {
                    var geometry = (FortressFlyingMinionGeometry) Geometry;
                    geometry.PlayGrabAnimation();
                }
                    break;
                    
                case e_healBoss:
                {
                    // The heal effect starts at the bulb and targets the owner, carrying the heal
                    // as its damage value.
                    _bulbFxData.data[0] = ((FortressFlyingMinionGeometry)Geometry).fxBulbOrigin.position;
                    // ownerId.Value is cast to int for the effect target.
                    _bulbFxData.targetId = (int)ownerId.Value;
                    _bulbFxData.dmgData.dmgType = (int)DamageType.Heal;
                    _bulbFxData.dmgData.damage = (int)FlyingMinionParameters.healPerChew;
                    
                    // Both effects play locally on each receiver of the event, so no further
                    // network broadcast is needed.
                    GameManagers.Fx.Play(FxTarget.Local, heal, _bulbFxData, out _, null);
                    GameManagers.Fx.Play(FxTarget.Local, pickup, new GameFxManager.PlayFxData(ownerId, new Vector3[] {transform.position}), out _, null);
                }
                    break;
                case e_hitPoints:
                    
                    // The lifebar shows the value as a fraction of max hit points, so 50 of 200
                    // shows 0.25; at zero or less the master also stops the attack logic.
                    var healthEvent = (FloatEventData)data;
                    
                    if (isMaster && healthEvent.value <= 0.0f)
                    {
                        MinionAttack.enabled = false;
                    }
                    ((MinionGeometry)Geometry).lifebar.UpdateLevel(healthEvent.value / Parameters.hitpoints);
                    break;
            }
        }

        /// <summary>
        /// The heal event drives only effects; the hit-point change itself happens here and only
        /// where _bAS is set.
        /// </summary>
        public void OnAttackHealBossRequest()
        {
            _controlEventsChannel.TriggerEvent(e_healBoss);
            
            if (_bAS)
                _bAS.HitPoints += FlyingMinionParameters.healPerChew;
        }

        /// <summary>
        /// Animation events fire on every peer, but the consume logic runs only on the master.
        /// </summary>
        public void OnAnimGrabMinion()
        {
            if (isMaster)
                ((FortressFlyingMinionAttack)MinionAttack).OnAnimGrabMinion();
        }

        /// <summary>
        /// Broadcasts the bite event so that every peer plays the grab animation.
        /// </summary>
        public void OnAttackGrabMinion()
        {
            _controlEventsChannel.TriggerEvent(e_beginBite);
        }
    }
}
