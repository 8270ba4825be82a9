/*
 * Tracks teammates' life state. The agent gains a location objective for each teammate who leaves
 * the Alive state and loses it when they return. Initialize registers for player creation and
 * removal notifications and subscribes to the state changes of every existing hero player except
 * itself; OnDestroy undoes both. Evaluate also clears the rezTarget objective when rage is neither
 * available nor active, and resets the proximity flag.
 */
using System.Collections.Generic;
using TalviNix.Assets;
using TalviNix.Utils;
using UnityEngine;

namespace TalviNix
{
	public class AIHealSensor : AISensor, ICharacterNotificationReceiver
	{
        /// <summary>
        /// Its name is used to look up the modifier in the match parameters; the id returned by
        /// that lookup is kept for Evaluate.
        /// </summary>
        public DataAssetReference modifierParams;
		public AIBoolPropertyReference rageAvailable;
        public AIBoolPropertyReference rageIsActive;
        public AIBoolProperty healTargetsInProximity;
        public AIObjectiveProperty rezTarget;

        private HeroAvatarState _avatarState;
		private HeroController _controller;
        private int _healModifierId;
        private HeroModifierParams_Resurrect _parameters;
        /// <summary>
        /// Avatar states already subscribed to. The set prevents double subscription and drives the
        /// unsubscription on destroy.
        /// </summary>
        private HashSet<AvatarState> _teammates;

		public override void Initialize()
		{
			base.Initialize();

			if (Agent.Owner)
			{
				_controller = Agent.Owner.GetComponent<HeroController>();
				_avatarState = _controller.AvatarState as HeroAvatarState;
			}

			// Property references must be bound to the agent before Evaluate reads them.
			rageAvailable.Initialize(Agent);
			rageIsActive.Initialize(Agent);

            // grab rez modifier info
		    ModifierParameters lp = MatchMode.Parameters.GetModifier(modifierParams.name, out _healModifierId);
            if (lp != null)
            {
                // The cast yields null if the modifier has another parameter type.
                _parameters = lp as HeroModifierParams_Resurrect;
            }

		    _teammates = new HashSet<AvatarState>();
            GameManagers.Characters.RegisterCharacterNotificationReceiver(this);

            // Existing players are registered here; players created later arrive through
            // PlayerEntityCreated.
            var players = PlayerEntity.allHeroPlayers;
            int len = players.Count;
            for (int i = 0; i < len; i++)
            {
                _RegisterTeammate(players[i].AvatarState);
            }
        }

		private void OnDestroy()
		{
            // A null set means Initialize never ran, so there is nothing to undo.
            if (_teammates == null)
                return;

            if (GameManagers.Characters != null)
                GameManagers.Characters.UnregisterCharacterNotificationReceiver(this);

            foreach (AvatarState avatarState in _teammates)
            {
                avatarState.OnStateChanged -= _OnAvatarStateChanged;
            }
        }

		public override void Evaluate()
		{
			base.Evaluate();

            var modifier = _avatarState.ModifierStack.GetModifierById(_healModifierId);
            if (modifier != null)
            {
                var rez = modifier as HeroModifier_Resurrect;
                if (rez)
                {
                    rez.GetRange();
                }
            }

            // Logic objective
            if (!rageAvailable.Property.Value && !rageIsActive.Property.Value)
            {
                // Drops the resurrect target when rage can neither be used nor is running.
                rezTarget.Objective = null;
            }

            // Emote indicator
		    if (healTargetsInProximity)
		    {
		        healTargetsInProximity.Value = false;
		    }
		}

		void ICharacterNotificationReceiver.PlayerEntityCreated(PlayerEntity entity)
		{
            _RegisterTeammate(entity.AvatarState);
        }

        void ICharacterNotificationReceiver.PlayerEntityRemoved(PlayerEntity entity)
		{
            // Removing a player drops that player's objective, looked up by the avatar's
            // GameObject.
            _RemoveObjective(entity.AvatarState);
        }

        private void _OnAvatarStateChanged(AvatarState avatarState)
        {
            // State changes of the agent's own avatar are ignored.
            if (avatarState != _avatarState)
            {
                // Any state other than Alive adds a priority 2 location objective for the
                // teammate; a return to Alive removes it again.
                if (avatarState.CurrentState != AvatarState.State.Alive)
                {
                    AIPlayerObjective objective = new AIPlayerObjective();
                    objective.AvatarState = avatarState;
                    objective.designation = ObjectiveDesignation.Location;
                    objective.priority = 2;

                    Agent.Objectives.AddObjective(objective);
                }
                else
                {
                    _RemoveObjective(avatarState);
                }
            }
        }

        private void _RegisterTeammate(AvatarState avatarState)
        {            
            if (avatarState != _avatarState)
            {
                // The set check stops a teammate reported by both the initial scan and a creation
                // notification from being subscribed twice.
                if (!_teammates.Contains(avatarState))
                {
                    _teammates.Add(avatarState);
                    avatarState.OnStateChanged += _OnAvatarStateChanged;
                }
            }
        }

        private void _RemoveObjective(AvatarState avatarState)
        {
            // Does nothing if no objective exists for that GameObject.
            AIObjective obj = Agent.Objectives.GetObjective(avatarState.gameObject);
            if (obj != null)
        {
                Agent.Objectives.RemoveObjective(obj);
            }
        }
    }
}
