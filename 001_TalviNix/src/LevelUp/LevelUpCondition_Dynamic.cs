/*
 * Levels an avatar up through an ordered list of tick thresholds, with ticks fed in from outside
 * through AddLevelUpTicks, and applies each reached level's modifier. The listener holds the
 * current level and the leftover ticks. On registration it only records its avatar and subscribes
 * to no event. After ticks are added, every level whose threshold is met is consumed in sequence,
 * and one level-up event is raised for the final level.
 */
using System.Collections.Generic;
using TalviNix.Assets;
using UnityEngine;

namespace TalviNix.LevelUp
{
    [CreateAssetMenu(
        fileName = "LevelUpCondition_Dynamic",
        menuName = "TalviNix/Config/Game/LevelUp/Dynamic")]
    public class LevelUpCondition_Dynamic : LevelUpCondition
    {
        [System.Serializable]
        public struct LevelUpLevel
        {
            public int tickCount;
            [Space]
            public string levelUpDescription;
        }
        
        public PlayerFaction faction;
        
        public string levelUpDescriptionCommon;
        public LevelUpLevel[] levelUps;
        
        public DataAssetReference[] modifiers;

        /// <summary>
        /// The cap equals the number of configured levels, and CurrentLevel never exceeds it.
        /// </summary>
        public int GetLevelCap()
        {
            return levelUps.Length;
        }

        public override LevelUpConditionListener CreateListener(int id)
        {
            return new DynamicLevelUpListener(this, id);
        }

        public override bool IsValid(AvatarState state)
        {
            return faction == state.player.character.RoomPlayer.Faction;
        }

        public class DynamicLevelUpListener : LevelUpConditionListener
        {
            private int _id;

            public LevelUpCondition_Dynamic ConditionParams { get; protected set; }
            public AvatarState AvatarState {get; protected set; }

            private List<int> _levelUpIndexes;
            public int CurrentTickCount { get; protected set; }
            public int CurrentLevel { get; protected set; }

            public DynamicLevelUpListener(LevelUpCondition behaviorBase, int id) : base(behaviorBase)
            {
                ConditionParams = behaviorBase as LevelUpCondition_Dynamic;
                _levelUpIndexes = new List<int>();
                _id = id;
            }

            public void AddLevelUpTicks(int levelUpTicks)
            {
                CurrentTickCount += levelUpTicks;
                _CheckLevelUp();
            }

            private void _CheckLevelUp()
            {
                bool triggerLevelUp = false;
                // Starts at the next unreached level and stops at the first threshold that is not
                // met. Example: with thresholds {10, 20}, CurrentLevel 0 and 35 ticks, level 1
                // costs 10 and leaves 25, then level 2 costs 20 and leaves 5. CurrentLevel becomes
                // 2 with 5 ticks carried over.
                for (int i = CurrentLevel; i < ConditionParams.levelUps.Length; i++)
                {
                    if (CurrentTickCount >= ConditionParams.levelUps[i].tickCount)
                    {
                        triggerLevelUp = true;
                        _ApplyLevelUpModifier(i);
                        CurrentLevel = i + 1;
                        CurrentTickCount -= ConditionParams.levelUps[i].tickCount;
                    }
                    else
                    {
                        break;
                    }
                }

                // A multi-level jump raises one event carrying the final level, while a modifier
                // is applied for each level passed.
                if (triggerLevelUp)
                {
                    ConditionParams._TriggerLevelUpEvent(AvatarState, _id, CurrentLevel);
                }
            }

            private void _ApplyLevelUpModifier(int level)
            {
                // Without a registered avatar the modifier is skipped, but the level still
                // advances and the ticks are still consumed.
                if (AvatarState)
                {
                    AvatarState.ModifierStack.AddModifier(ConditionParams.modifiers[level].name,AvatarState.Id);
                }
            }

            public override void RegisterAvatarState(AvatarState state)
            {
                AvatarState = state;
            }

            public override void ResyncState()
            {
                // pass
            }

            public override void UnregisterAvatarState(AvatarState state)
            {
                AvatarState = null;
            }

            public override int GetConditionId()
            {
                return _id;
            }
        }
    }
    
    
}
