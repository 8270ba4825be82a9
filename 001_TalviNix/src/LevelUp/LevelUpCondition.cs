/*
 * Defines the shared base for level-up condition assets. Each subclass decides which avatars
 * qualify through IsValid and builds a per-avatar listener through CreateListener. Listeners
 * report progress through _TriggerLevelUpEvent, which fills one reused event-data object with the
 * player, condition id and level and raises "LvlUp". The resync flag marks state that is being
 * re-sent, not a new level.
 */
using System;
using TalviNix.Assets;
using UnityEngine;

namespace TalviNix.LevelUp
{
    public abstract class LevelUpCondition : ScriptableObject
    {
        [Header("Stats")]
        public string statsName;
        
        [Header("Presentation")]
        public bool visible = true;
        public Sprite levelUpIcon;
        public string levelUpName = "[LEVEL UP]";
        public Color levelUpColor;

        public abstract bool IsValid(AvatarState state);

        public abstract LevelUpConditionListener CreateListener(int id);

        /// <summary>
        /// Excluded from serialization. There is one instance per asset, and it is overwritten on
        /// each trigger, so its fields reflect only the latest call.
        /// </summary>
        [NonSerialized]
        protected Events.LevelUpEventData _eventData = new Events.LevelUpEventData();

        public virtual string StatsName
        {
            get { return statsName; }
        }

        protected virtual void _TriggerLevelUpEvent(AvatarState avatarState, int id, int level, bool resync = false)
        {
            if (avatarState == null)
                return;

            _eventData.player = avatarState.player.character.RoomPlayer;
            _eventData.levelUpConditionId = (ushort) id;
            _eventData.levelUpConditionLevel = (short) level;
            _eventData.resyncEvent = resync;
            
            GameManagers.Events.Trigger("LvlUp", _eventData);
        }
    }

    public abstract class LevelUpConditionListener
    {
        public LevelUpConditionListener(LevelUpCondition behaviorBase) { }
        public abstract int GetConditionId();
        public abstract void RegisterAvatarState(AvatarState state);
        public abstract void UnregisterAvatarState(AvatarState state);
        public abstract void ResyncState();
    }
}
