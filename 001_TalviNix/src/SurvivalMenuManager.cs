/*
 * Menu manager for survival matches. Its Awake does not call the base Awake: it registers itself
 * as the global menu manager, optionally survives scene loads, shows the loading screen and
 * listens for match state changes. Every state except END is passed on to the base handler.
 */
using TalviNix.Inventory;
using TalviNix.UI;
using TalviNix.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static TalviNix.MatchMode;

namespace TalviNix
{
    public class SurvivalMenuManager : MatchMenuManager
    {
        protected override void Awake()
        {
            MenuManager.Instance = this;
            if (persistent)
            {
                DontDestroyOnLoad(gameObject);
            }
            LoadingScreenMenu.Show();
            if (GameManagers.Match != null)
            {
                GameManagers.Match.OnStateChanged += OnGameStateChanged;
            }
        }

        protected override void OnGameStateChanged(MatchManager.State state)
        {
            if (state == MatchManager.State.END)
            {
                return; // handled by the survival report screen
            }
            base.OnGameStateChanged(state);
        }
    }
}
