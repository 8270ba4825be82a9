/*
 * Shows the lobby menu as soon as this menu activates, after base activation.
 */
using TalviNix.UI;
using UnityEngine;
using TalviNix;

public class BossExpLoobyMenu : SimpleMenu<BossExpLoobyMenu> {
    public override void OnActivate() {
        base.OnActivate();
        Debug.Log("GodsFavorLobbyMenu");
        SimpleMenu<LobbyMenu>.Show();
    }
}
