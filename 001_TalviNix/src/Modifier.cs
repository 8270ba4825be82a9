using System;
using System.Collections.Generic;
using UnityEngine;
using TalviNix.Progression;
using TalviNix.UI;
using TalviNix.Assets;

namespace TalviNix
{
    /// <summary>
    /// Base class for all Modifiers.
    /// Handles data initialisation and behaviour from the configuration of modifier.
    /// </summary>
    public class Modifier : MonoBehaviour
    {
        /// <summary>
        /// Provides the ability on a modifier to receive data opaquely from other code.
        /// </summary>
        public class CommandEventData : ModifierStack.OperationEventData
        {
            public ushort modifierCommandId;
        }


        /// <summary>
        /// Provides additional data for the specific behaviour of the damage modifier on the victim.
        /// </summary>
        public class DamageModifierCommandData : CommandEventData
        {
            public ushort damage;
            public ushort[] relevantIds;
        }

        /// <summary>
        /// When true, each issuing entity can trigger this modifier only once.
        /// </summary>
        public bool triggerOncePerPlayer;

        protected ModifierParameters _parameters;
        protected int _id;
        protected ModifierStack _modifierStack = null;
        protected float _startTime;

        protected List<EntityId> _issuingIds;

        /// <summary>
        /// Reused for every command so no allocation happens per send.
        /// </summary>
        protected CommandEventData _commandEventData = new CommandEventData();


        protected virtual void Awake()
        {
        }



        protected virtual void OnDestroy()
        {
        }


        private void Update()
        {
            // Nothing runs until Setup has given this modifier its owning stack.
            if (_modifierStack == null)
            {
                return;
            }

            OnUpdate();
        }


        protected virtual void OnUpdate()
        {
            // A duration of zero or less means the modifier never expires by time.
            if (_parameters && _parameters.duration > 0f && Time.time - _startTime > _parameters.duration)
            {
                _modifierStack.RemoveModifier(_id);
            }
        }


        /// <summary>
        /// Setups the data driven from the customisable modifier.
        /// </summary>
        /// <param name="id">The id of the modifier.</param>
        public virtual void Setup(int id, ModifierStack modifierStack)
        {
            _modifierStack = modifierStack;
            _id = id;
            _startTime = Time.time;
            // The id indexes the match mode's modifier list, so it must be valid for the current
            // mode.
            _parameters = MatchMode.Parameters.modifiers[_id];
        }


        /// <summary>
        /// Renews the duration of the modifier and refreshes it on the modifier stack.
        /// </summary>
        public virtual void Refresh()
        {
            _startTime = Time.time;
            // The stack is told too so the matching effect and its display can renew as well.
            _modifierStack.RefreshModifier(_id);
        }


        /// <summary>
        /// Sends command data to the effect of this modifier through the modifier stack.
        /// </summary>
        protected virtual void SendToEffect(CommandEventData data)
        {
            _modifierStack.ModifierEffectCommand(_id, data);
        }


        /// <summary>
        /// Checks if the target player of a modifier is unique.<br/>
        /// Will add the new player to the Modifier's list of unique targets if it doesn't already exist inside.
        /// <br/>
        /// If the modifier is not set to unique targeting, the modifier will be applied to all players that step on it.
        /// </summary>
        public bool ValidateIssuingId(EntityId issuingId)
        {
            if (!triggerOncePerPlayer)
            {
                return true;
            }

            // Invalid ids are never recorded, so they always pass the once-per-player check.
            if (issuingId == EntityId.Invalid)
            {
                return true;
            }

            if (_issuingIds == null)
            {
                _issuingIds = new List<EntityId>();
            }

            // A repeat of a recorded id is refused; the first sighting is recorded and accepted.
            if (_issuingIds.Contains(issuingId))
            {
                return false;
            }
            _issuingIds.Add(issuingId);
            return true;
        }


        /// <summary>
        /// Returns the modifier stack that owns this modifier.
        /// </summary>
        public ModifierStack GetOwnerStack()
        {
            return _modifierStack;
        }


        /// <summary>
        /// Allows changes to the duration of the modifier while it is active.
        /// The configured duration is not changed, instead the start time is shifted
        /// by the difference between the given and the configured duration.
        /// </summary>
        public void UpdateDuration(float duration)
        {
            // Example: configured 5 s, new 8 s shifts the start 3 s later, so expiry comes 3 s
            // later than planned; a shorter value ends it sooner.
            _startTime += (duration - _parameters.duration);
        }


        /// <summary>
        /// Triggers the combo success event for each player among the given ids.
        /// </summary>
        /// <param name="ids">Entity ids of the players that triggered the combo.</param>
        /// <param name="comboName">The name of the combo that has been triggered.</param>
        public static void TriggerComboSuccess(List<EntityId> ids, string comboName)
        {
            // One data object is reused; its fields are overwritten before each trigger.
            var data = new Events.ComboSuccessData();
            for (int i = 0; i < ids.Count; i++)
            {
                // Ids without a player entity are skipped silently.
                var pl = ids[i].GameObject.GetComponent<PlayerEntity>();
                if (pl)
                {
                    data.player = pl.character.RoomPlayer;
                    data.comboName = comboName;

                    GameManagers.Events.Trigger("ComboSuccess", data);
                }
            }
        }
    }
}
