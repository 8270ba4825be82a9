using UnityEngine;
using TalviNix.Gameplay;
using TalviNix;
/// <summary>
/// This Action triggers a MonsterKilled event for the protagonist of a single player mode.
/// </summary>
public class ActorDeathEventAction : Action
{
    public Events.MonsterKillEventData.MonsterDesignation monsterDesignation;

    #region Action Overrides
    public override void Run()
    {
        base.Run();

        if(GameManagers.Events != null)
        {
            // Only single-player modes have a protagonist to credit, so other modes trigger no
            // event.
            var sp = GameManagers.Match.Mode as ISinglePlayerMode;
            if (sp != null)
            {
                GameManagers.Events.Trigger("MonsterKilled", Events.MonsterKillEventData.Create(sp.GetProtagonist(), monsterDesignation));
            }
        }
    }
    #endregion
}
