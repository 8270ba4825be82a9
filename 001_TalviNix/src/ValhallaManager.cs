using TalviNix.Progression;
using UnityEngine;
using TalviNix;

/// <summary>
/// Valhalla Manager for Valhalla Welcome/Lobby Scene operatoins
/// </summary>
public class ValhallaManager : MonoBehaviour {
    public GameObject bossgardGate;

    private void Awake() {
        // The gate is shown only when no game mode has been selected.
        bossgardGate.SetActive(GameManagers.ModeManager.SelectedMode == null);
    }
}
