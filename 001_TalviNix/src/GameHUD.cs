using System.Collections.Generic;
using TalviNix.UI;
using UnityEngine;

namespace TalviNix
{
    /// <summary>
    /// The match HUD menu. It initializes its widgets once, hands each registered avatar state to
    /// them and shuts them down when destroyed. Back on the HUD pauses the match.
    /// </summary>
    public class GameHUD : SimpleMenu<GameHUD>
    {
        [Header("HUD")]
        public List<HUDWidget> widgets = new List<HUDWidget>();
        /// <summary>
        /// Panels widgets are placed in, found by GetContainer through their object names.
        /// </summary>
        public RectTransform[] containers;

        private bool _widgetsInitialized;

        /// <summary>
        /// Runs after the Awake of every widget below the HUD.
        /// </summary>
        private void Start()
        {
            _InitializeWidgets();
        }

        protected override void OnDestroy()
        {
            if (_widgetsInitialized)
            {
                for (int i = 0; i < widgets.Count; i++)
                {
                    if (widgets[i] != null)
                    {
                        widgets[i].Shutdown();
                    }
                }
            }
            base.OnDestroy();
        }

        public override void OnBackPressed()
        {
            if (GameManagers.Match != null && GameManagers.Match.Mode != null)
            {
                GameManagers.Match.Mode.PauseMatch();
            }
        }

        public virtual void Register(AvatarState avatarState)
        {
            // An avatar can register before Start when it spawns in the HUD's first frame.
            _InitializeWidgets();
            for (int i = 0; i < widgets.Count; i++)
            {
                if (widgets[i] != null)
                {
                    widgets[i].RegisterAvatarState(avatarState);
                }
            }
        }

        public virtual void Unregister(AvatarState avatarState)
        {
        }

        public virtual void Unregister(ModifierEffect modifier)
        {
        }

        public virtual void Play(int eventId)
        {
        }

        protected virtual void OnResourceChanged(AvatarState avatarState, AvatarState.Resource resource, float previous, float current, float max)
        {
        }

        /// <summary>
        /// Null when no container has that name.
        /// </summary>
        public RectTransform GetContainer(string containerName)
        {
            if (containers == null)
            {
                return null;
            }
            return System.Array.Find(containers, c => c != null && c.name == containerName);
        }

        private void _InitializeWidgets()
        {
            if (_widgetsInitialized)
            {
                return;
            }

            _widgetsInitialized = true;
            for (int i = 0; i < widgets.Count; i++)
            {
                if (widgets[i] != null)
                {
                    widgets[i].Initialize();
                }
            }
        }
    }
}
