/*
 * A container widget that passes initialize, avatar registration and shutdown on to its child
 * widgets. It does so only when the match mode uses a third-person view and the local human player
 * is not the boss. Initialize decides this once. If the conditions fail, it clears the mode
 * reference and hides widgetPanel, and every later call returns at the null check.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TalviNix
{
    public class WidgetThirdPersonHero : HUDWidget
    {
        public List<HUDWidget> widgets;
        public RectTransform widgetPanel;


        /// <summary>
        /// Null when the panel is disabled. Every later method tests it first.
        /// </summary>
        private IThirdPersonViewMode _thirdPersonViewMode;


        public override void Initialize()
        {
            base.Initialize();

            _thirdPersonViewMode = GameManagers.Match.Mode as IThirdPersonViewMode;

            // A local human boss player turns the panel off, even in a third-person match.
            if (_thirdPersonViewMode == null || !_thirdPersonViewMode.IsUsingThirdPersonView() || GameManagers.Room.FindLocalPlayer(x => x.IsHuman() && x.Faction == PlayerFaction.BOSS) != null)
            {
                _thirdPersonViewMode = null;
                widgetPanel.gameObject.SetActive(false);
                return;
            }
            widgetPanel.gameObject.SetActive(true);


            if (!_thirdPersonViewMode.IsUsingThirdPersonView()) return;

            {
                // Children are visited from last to first, here and in the other forwarding
                // methods.
                for (int i = widgets.Count - 1; i >= 0; i--)
                {
                    widgets[i].Initialize();
                }
            }
        }

        public override void RegisterAvatarState(AvatarState state)
        {
            if(_thirdPersonViewMode == null)
            {
                return;
            }

            // Only states of a local, human room player reach the children and the base; all other
            // states are ignored.
            if ((!GameManagers.Room.IsLocal(state.player.character.RoomPlayer)) || (!state.player.character.RoomPlayer.IsHuman()))
                return;

            if (!_thirdPersonViewMode.IsUsingThirdPersonView()) return;

            for (int i = widgets.Count - 1; i >= 0; i--)
            {
                widgets[i].RegisterAvatarState(state);
            }

            // Base registration runs after the children have registered.
            base.RegisterAvatarState(state);
        }

        public override void UnregisterAvatarState(AvatarState state)
        {
            if (_thirdPersonViewMode == null)
            {
                return;
            }

            // A null state or a missing room manager ends the call before the state is used.
            if (state == null || GameManagers.Room == null)
            {
                return;
            }

            // Unlike registration, this path does not check IsHuman.
            if (!GameManagers.Room.IsLocal(state.player.character.RoomPlayer))
                return;

            if (!_thirdPersonViewMode.IsUsingThirdPersonView()) return;

            for (int i = widgets.Count - 1; i >= 0; i--)
            {
                widgets[i].UnregisterAvatarState(state);
            }

            base.UnregisterAvatarState(state);
        }

        public override void Shutdown()
        {
            // Base shutdown runs before the checks, so it happens even when the panel was
            // disabled.
            base.Shutdown();

            if (_thirdPersonViewMode == null)
            {
                return;
            }

            if (!_thirdPersonViewMode.IsUsingThirdPersonView()) return;

            for (int i = widgets.Count - 1; i >= 0; i--)
            {
                widgets[i].Shutdown();
            }
        }

    }
}
