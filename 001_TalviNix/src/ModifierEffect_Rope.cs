/*
 * Applies the stackable rope slow to the target and undoes it on End. Begin casts the stack to
 * actor, boss or hero, in that order, then plays the matching fx and applies the first stack. Each
 * AddToStack command from Modifier_Rope applies one more stack. The amounts that AddResource
 * returns are summed into running totals, so End can subtract exactly what was added.
 */
using UnityEngine;

namespace TalviNix
{
    public class ModifierEffect_Rope : ModifierEffect
    {
        public GameFxAssetReference boss = default;
        public GameFxAssetReference hero = default;
        
        /// <summary>
        /// Cast from the base parameters in Begin, and read for the stack cap, the decay amounts
        /// for each target kind and the announcer stack count.
        /// </summary>
        private ModifierParams_Rope _stackableSlowConfig = default;

        private HeroModifierStack _heroStack;
        private ActorModifierStack _actorStack;
        private BossModifierStack _bossStack;

        int _stackCount;
        
        /// <summary>
        /// These are running sums of the amounts AddResource reported, plus root counts, so End can
        /// reverse every stack.
        /// </summary>
        float _totalMvDecay;
        float _totalAttkDecay;
        float _totalMovementRoot;
        float _totalEvadeRoot;

        public enum Command
        {
            AddToStack,
        }
        
        protected override void Begin()
        {
            base.Begin();

            _stackableSlowConfig = (ModifierParams_Rope) _parameters;

            _actorStack = _modifierStack as ActorModifierStack;
            if (!_actorStack)
            {
                _bossStack = _modifierStack as BossModifierStack;
                if(!_bossStack)
                    _heroStack = _modifierStack as HeroModifierStack;
            }
            
            int fxId;
            // The fx reference converts to an int. The hero fx is the default, and only a boss
            // stack swaps it for the boss fx.
            int fx = hero;
            if (_bossStack)
                fx = boss;
            GameManagers.Fx.Play(FxTarget.Local, fx, GameFxManager.PlayFxData.c_Null, out fxId, transform);
            
            Slow();
        }

        public override void End()
        {
            // Removes every accumulated slow and root before the base End by adding the negated
            // totals.
            _modifierStack.AddResource(ModifierStack.ModifiableParameters.MovementSpeedMultiplier, -_totalMvDecay);
            _modifierStack.AddResource(ModifierStack.ModifiableParameters.AttackSpeedMultiplier, -_totalAttkDecay);
            _modifierStack.AddResource(ModifierStack.ModifiableParameters.EvadeRoots, -_totalEvadeRoot);
            _modifierStack.AddResource(ModifierStack.ModifiableParameters.MovementRoots, -_totalMovementRoot);

            base.End();
        }

        public override void Refresh()
        {
            base.Refresh();
        }

        private void Slow()
        {
            // Stacks are capped at maxStackCount, and calls beyond the cap change nothing.
            if (_stackCount >= _stackableSlowConfig.maxStackCount)
                return;
            
            _stackCount++;
            
            if (_bossStack)
            {
                _totalMvDecay += _modifierStack.AddResource(ModifierStack.ModifiableParameters.MovementSpeedMultiplier,
                    -_stackableSlowConfig.movementSpeedDecayBoss);
                _totalAttkDecay += _modifierStack.AddResource(ModifierStack.ModifiableParameters.AttackSpeedMultiplier,
                    -_stackableSlowConfig.attackSpeedDecayBoss);
            }
            else if (_heroStack)
            {
                // Example with maxStackCount 2: the first stack (count 1) slows the hero and adds
                // an evade root, and the second (count 2) adds only a movement root while the
                // earlier slow stays.
                if (_stackCount < _stackableSlowConfig.maxStackCount)
                {
                    _totalMvDecay += _modifierStack.AddResource(ModifierStack.ModifiableParameters.MovementSpeedMultiplier,
                        -_stackableSlowConfig.movementSpeedDecayHero);
                    _totalAttkDecay += _modifierStack.AddResource(ModifierStack.ModifiableParameters.AttackSpeedMultiplier,
                        -_stackableSlowConfig.attackSpeedDecayHero);
                    _modifierStack.AddResource(ModifierStack.ModifiableParameters.EvadeRoots, 1);
                    _totalEvadeRoot++;
                }
                else
                {
                    _modifierStack.AddResource(ModifierStack.ModifiableParameters.MovementRoots, 1);
                    _totalMovementRoot++;
                }
            }else if (_actorStack)
            {
                // Actors are slowed and movement-rooted on every stack.
                _totalMvDecay += _modifierStack.AddResource(ModifierStack.ModifiableParameters.MovementSpeedMultiplier,
                    -_stackableSlowConfig.movementSpeedDecaActor);
                _totalAttkDecay += _modifierStack.AddResource(ModifierStack.ModifiableParameters.AttackSpeedMultiplier,
                    -_stackableSlowConfig.attackSpeedDecayActor);
                _modifierStack.AddResource(ModifierStack.ModifiableParameters.MovementRoots, 1);
                _totalMovementRoot++;
            }
        }

        public override void OnDataReceived(Modifier.CommandEventData data)
        {
            base.OnDataReceived(data);

            // The raw command id is cast straight to Command, and ids other than AddToStack fall
            // through the switch unhandled.
            Command command = (Command) data.modifierCommandId;
            switch (command)
            {
                case Command.AddToStack:
                    Slow();
                    
                    if (_heroStack || _bossStack)
                    {
                        //Sound
                        if (_stackCount == _stackableSlowConfig.narratorVoiceStackCount)
                        {
                            SoundManager.Play(SoundManager.AnnouncerEvent.BossSlowMo);
                            GameManagers.Events.Trigger("AnnEvents", new IntEventData((int)GameEventsAnnouncer.AnnouncerEvent.SlowMotion));
                        }
                    }
                    break;
                
            }
        }
    }
}
