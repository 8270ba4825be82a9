/*
 * A GameSequence that, on play, activates the boss arena hazards. It ends the match as a hero win
 * when the first activatable actor's minion spawner removes a minion.
 */
using UnityEngine;

namespace TalviNix
{
    public class MapActorActivator : GameSequence
    {
        public override void Play()
        {
            base.Play();
            if(BossArenaActorController.Instance != null)
            {
                if(BossArenaActorController.Instance.bossActivableActors.Length > 0)
                {
                    // Only the first actor is watched, and only if it has a BaseMinionSpawner.
                    var ms = BossArenaActorController.Instance.bossActivableActors[0].GetComponent<BaseMinionSpawner>();
                    if (ms)
                    {
                        ms.OnMinionRemoved += _OnMinionKilled;
                    }
                }

                BossArenaActorController.Instance.ActivateHazards();
            }
        }

        private void _OnMinionKilled(BaseMinion minion)
        {
            GameManagers.Match.Mode.EndMatch(MatchMode.MatchResult.HERO_WIN);
        }
    }
}
