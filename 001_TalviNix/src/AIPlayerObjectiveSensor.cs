/*
 * Adds an objective for each player attack target, filtered by team. Player targets that pass the
 * base affiliation check are kept or dropped by sameTeam, and the objective factory builds the
 * objective.
 */
using TalviNix.Utils;

namespace TalviNix
{
	public class AIPlayerObjectiveSensor : AIAttackTargetSensor
	{
        public bool sameTeam = false;

        protected override void _AddTarget(AttackTarget target)
        {
            PlayerAttackTarget playerTarget = target as PlayerAttackTarget;
            if (playerTarget != null)
            {
                if (Agent.playerCharacter != null)
                {
                    // Keeps teammates when sameTeam is true and opponents when it is false.
                    if (sameTeam != (Agent.playerCharacter.RoomPlayer.TeamId == playerTarget.GetTeamId()))
                    {
                        return;
                    }
                }

                if(_objectiveFactory)
                {
                    _objectiveFactory.AddEntity(Agent, playerTarget.AvatarState);
                }
            }
        }
    }
}
