/*
 * Inverts control while sickness lasts: a boss gets its cursor axes inverted, and a hero gets its
 * strafe, move and reverse speeds negated. Begin plays the matching fx under the parent transform,
 * applies the inversion and triggers the sickness announcer event and sound. End stops the fx and
 * undoes the inversion before the base End.
 */
using UnityEngine;

namespace TalviNix
{
    public class ModifierEffect_Sickenss : ModifierEffect
    {
        private ModifierParams_Sickness _config = default;
        private int _invertFxId;

        public GameFxAssetReference boss = default;
        public GameFxAssetReference hero = default;
        
        private BossCursor _cursor;
        private HeroModifierStack _heroStack;
        private BossModifierStack _bossStack;
        protected override void Begin()
        {
            _heroStack = _modifierStack as HeroModifierStack;
            _bossStack = _modifierStack as BossModifierStack;
            
            if (_heroStack)
                GameManagers.Fx.Play(FxTarget.Local, hero, GameFxManager.PlayFxData.c_Null, 
                    out _invertFxId, transform.parent);
            else if (_bossStack)
                GameManagers.Fx.Play(FxTarget.Local, boss, GameFxManager.PlayFxData.c_Null, 
                    out _invertFxId, transform.parent);
            
            base.Begin();

            if (_bossStack)
            {
                if (BossController.instance)
                {
                    // The cursor is kept so End can restore its axes. If no cursor was found, End
                    // takes the hero branch instead.
                    _cursor = BossController.instance.Cursor;
                    if (_cursor)
                    {
                        _cursor.invertXaxis = true;
                        _cursor.invertYaxis = true;
                    }
                }   
            }
            else if (_heroStack != null && _heroStack.GetHeroController())
            {
                var hc = _heroStack.GetHeroController();
                // Negating a speed is its own inverse, so End multiplies by -1 again to restore
                // the values. This depends on the same hero controller still being returned then.
                hc.StrafeSpeed *= -1;
                hc.MoveSpeed *= -1;
                hc.ReverseSpeed *= -1;
            }
            
            GameManagers.Events.Trigger("AnnEvents", new IntEventData((int)GameEventsAnnouncer.AnnouncerEvent.Sickness));
            
            SoundManager.Play(SoundManager.AnnouncerEvent.Sickness);
        }

        public override void End()
        {
            GameManagers.Fx.Stop(FxTarget.Local, _invertFxId);

            if (_cursor)
            {
                _cursor.invertXaxis = false;
                _cursor.invertYaxis = false;
            }else if (_heroStack != null && _heroStack.GetHeroController())
            {
                var hc = _heroStack.GetHeroController();
                hc.StrafeSpeed *= -1;
                hc.MoveSpeed *= -1;
                hc.ReverseSpeed *= -1;
            }

            base.End();
        }
    }
}
