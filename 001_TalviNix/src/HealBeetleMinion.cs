/*
 * Healing minion, built on the spitter minion, that turns two control events into heal effects.
 * e_healPlayer plays the heal effect aimed at a player id carried in the event, with heal-type
 * damage data sized from the player heal amount. e_healMinion plays the same effect at a minion
 * id, with no damage data. ConsumeForHpMinion kills the beetle, raises another minion's hit points
 * directly and fires e_healMinion with that minion's id, so the effect shows on the consumer.
 */
using UnityEngine;

namespace TalviNix
{
    public class HealBeetleMinion : ShroomSpitterMinion
    {
        public GameFxAssetReference heal;
        public const ushort e_healPlayer = 10;
        public const ushort e_healMinion = 11;

        private GameFxManager.PlayFxData _bulbFxDataPlayer = null;
        private GameFxManager.PlayFxData _bulbFxDataMinion = null;

        public override void OnStartMaster()
        {
            base.OnStartMaster();
        }

        public override void OnStartSlave()
        {
            base.OnStartSlave();
        }

        public override float OnReceiveDamage(EntityId owner, float value, DamageType type, HeroRageLevel rageLevel = HeroRageLevel.None)
        {
            return base.OnReceiveDamage(owner, value, type, rageLevel);
        }

        protected override void _OnControlEvent(int eventId, IEventData data)
        {
            // Base events are handled first, so ids 10 and 11 also pass through the spitter's own
            // handler.
            base._OnControlEvent(eventId, data);
            switch(eventId)
            {
                case e_healPlayer:
                {
                    // Effect data is built once per kind and then reused; each event rewrites only
                    // the position, the target and the amount.
                    if(this._bulbFxDataPlayer == null)
                    {
                        this._bulbFxDataPlayer = new GameFxManager.PlayFxData(this.ownerId, new Vector3[1], null, new GameFxManager.DamageFxData(), -1);
                    }
                    var playerFax = data as IntEventData;
                    this._bulbFxDataPlayer.data[0] = this.transform.position + Vector3.up * 3;
                    this._bulbFxDataPlayer.targetId = playerFax.value;
                    this._bulbFxDataPlayer.dmgData.dmgType = (int)DamageType.Heal;
                    // The heal amount is truncated to an int, so 30.7 becomes 30.
                    this._bulbFxDataPlayer.dmgData.damage = (int)(this.Parameters as HealBeetleMinionParameters).healAmmountPlayer;
                    int fxTargetId;
                    GameManagers.Fx.Play(FxTarget.Local, this.heal, _bulbFxDataPlayer, out fxTargetId);
                    break;
                }
                case e_healMinion:
                {
                    if(this._bulbFxDataMinion == null)
                    {
                        this._bulbFxDataMinion = new GameFxManager.PlayFxData(this.ownerId, new Vector3[1]);
                    }
                    var minionFx = data as IntEventData;
                    this._bulbFxDataMinion.data[0] = this.transform.position + Vector3.up * 3;
                    this._bulbFxDataMinion.targetId = minionFx.value;
                    int fxTargetId;
                    GameManagers.Fx.Play(FxTarget.Local, this.heal, _bulbFxDataMinion, out fxTargetId);
                    break;
                }
            }
        }

        public void ConsumeForHpMinion(Minion consumer)
        {
            this.State = States.Dead;
            this.AttackPhase = 2;
            // With the default amount of 30, a consumer at 40 hit points is assigned 70.
            consumer.HitPoints += (this.Parameters as HealBeetleMinionParameters).healAmmountOtherMinions;
            // The consumer's id is narrowed to int to fit IntEventData; the event then drives the
            // heal effect in _OnControlEvent.
            this._controlEventsChannel.TriggerEvent(e_healMinion, new IntEventData((int)(consumer.Id.Value)));
        }
    }
}
