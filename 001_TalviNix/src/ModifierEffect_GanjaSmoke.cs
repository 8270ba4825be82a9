/*
 * Applies the smoke debuff. On begin a hero gets wobble, sign-flipped movement speeds and a
 * looping effect. Each refresh adds more wobble to the hero and to the boss cursor, up to
 * maxStackNumber times. On end it stops the effect, resets the hit count and sets the hero's
 * wobble to zero.
 */
using UnityEngine;

namespace TalviNix
{
    public class ModifierEffect_GanjaSmoke : ModifierEffect
    {
        public GameFxAssetReference effect;

        private ModifierParams_GanjaSmoke _config;
        private HeroController _heroCtrl;
        private BossController _bossCtrl;

        private int _dotFxId;

        private int _smokeHits;

        protected override void Begin()
        {
            base.Begin();
            _config = (ModifierParams_GanjaSmoke) _parameters;

            _bossCtrl = BossController.instance;
            _heroCtrl = (_modifierStack as HeroModifierStack)?.GetHeroController();
            if (_heroCtrl)
            {
                _heroCtrl.WobbleAmount += _config.wobbleVikingStrength;
                _heroCtrl.WobbleFrequency = _config.wobbleVikingFreq;
                _heroCtrl.RefreshConfigValues();
            
                // Multiplying by -1 flips the sign of all three speeds; doing it a second time
                // would flip them back.
                _heroCtrl.MoveSpeed *= -1f;
                _heroCtrl.StrafeSpeed *= -1f;
                _heroCtrl.ReverseSpeed *= -1f;
                GameManagers.Fx.Play(FxTarget.Local, (int)effect, GameFxManager.PlayFxData.c_Null, out _dotFxId, transform.parent);

            }
            
        }

        public override void Refresh()
        {
            base.Refresh();
            // With maxStackNumber at 3, the first three refreshes each add wobble. Later refreshes
            // run only the base refresh until End resets the count.
            if (_smokeHits >= _config.maxStackNumber)
            {
                return;
            }

            _smokeHits++;
            // The boss is reached through the singleton read in Begin, whatever kind of stack this
            // effect sits on.
            if (_bossCtrl)
            {
                _bossCtrl.Cursor.WobbleAmount += _config.wobbleBossStrength_Free;
            }

            if (_heroCtrl)
            {
                _heroCtrl.WobbleAmount += _config.wobbleVikingStrength;
            }
        }

        protected override void Run()
        {
            base.Run();
        }

        public override void End()
        {
            GameManagers.Fx.Stop(FxTarget.Local, _dotFxId);
            _smokeHits = 0;
            if (_heroCtrl)
            {
                // Wobble is set to zero outright rather than reduced by what this effect added,
                // and then the controller reloads its config values.
                _heroCtrl.WobbleAmount = 0f;
                _heroCtrl.RefreshConfigValues();
            }
            
            base.End();
        }
    }
}
