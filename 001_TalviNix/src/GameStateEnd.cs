/*
 * Ends a match by hiding the in-game HUD and choosing a cutscene prefab from the match result: the
 * hero cinematic for a hero win, the boss cinematic for a boss win. The spawned cutscene calls
 * back into this state when it finishes, and that callback activates the lobby state. If no prefab
 * is assigned for that result, the lobby is entered at once.
 */
using TalviNix.Assets;
using TalviNix.Game;
using TalviNix.UI;
using UnityEngine;

namespace TalviNix
{
    public class GameStateEnd : GameState<GameStateEnd>
    {
        public GameObject heroCinematic;
        public GameObject bossCinematic;

        public override void OnActivate()
        {
            SimpleMenu<GameHUD>.Hide();

            // Only the two listed results are handled; any other value plays no cutscene and never
            // moves on to the lobby.
            switch (GameManagers.Match.Mode.Result)
            {
                case MatchMode.MatchResult.HERO_WIN:
                    if (heroCinematic)
                    {
                        var cutscene = Instantiate(heroCinematic).GetComponent<EndGameCutscene>();
                        cutscene.OnFinished = OnCinematicEnded;
                        cutscene.Play();
                    }
                    else
                    {
                        OnCinematicEnded();
                    }

                    break;

                case MatchMode.MatchResult.BOSS_WIN:
                    if (bossCinematic)
                    {
                        var cutscene = Instantiate(bossCinematic).GetComponent<EndGameCutscene>();
                        cutscene.OnFinished = OnCinematicEnded;
                        cutscene.Play();
                    }
                    else
                    {
                        OnCinematicEnded();
                    }

                    break;
            }
        }

        public override void OnDeactivate()
        {
            // Each state owns its GameObject and destroys it when another state takes over.
            Destroy(gameObject);
        }

        private void _GoToLobby()
        {
            GameStateLobby.Activate();
        }

        private void OnCinematicEnded()
        {
            _GoToLobby();
        }
    }
}
