/*
 * Plays a tinted level-up effect on a hero's modifier stack. Setup keeps the hero stack and the
 * level-up config, then plays the effect once, unless no icon is set or the player is a bot. Each
 * Refresh plays it again. The effect is local, follows the stack's transform and carries the hue
 * of the config color.
 */
using UnityEngine;

namespace TalviNix
{
    public class HeroModifierEffect_LevelUp_Base : ModifierEffect
    {
        protected HeroModifierParams_LevelUp_Base _baseConfig;
        private HeroModifierStack _heroStack;
        private int _extraIconId;

        public override void Setup(ModifierStack modifierStack, ModifierParameters parameters)
        {
            base.Setup(modifierStack, parameters);
            // Stacks that are not hero stacks get no config and no effect from Setup.
            _heroStack = _modifierStack as HeroModifierStack;

            if (_heroStack == null)
            {
                return;
            }

            _baseConfig = parameters as HeroModifierParams_LevelUp_Base;

            // This is Unity's object test, which is true only when an icon sprite is assigned.
            if (_baseConfig.icon)
            {
                if (_heroStack.GetAvatarState().player.character.RoomPlayer.IsBot())
                {
                    return;
                }

                _PlayFx();
            }
        }

        public override void Refresh()
        {
            base.Refresh();
            _PlayFx();
        }

        private void _PlayFx()
        {
            GameFxManager.PlayFxData playFxData = new GameFxManager.PlayFxData(_modifierStack.Id, new Vector3[1],
                new Vector2[1]);
            // Only the hue is kept: for example, pure green (0,1,0) gives h ≈ 0.333, which is sent
            // as (0.333, 0.333).
            Color.RGBToHSV(_baseConfig.color, out float h, out _, out _);
            playFxData.data[0] = transform.position;
            playFxData.data2[0] = Vector2.one * h;
            GameManagers.Fx.Play(FxTarget.Local, GameManagers.Fx.levelUp, playFxData, out _, _modifierStack.transform);
        }
    }
}
