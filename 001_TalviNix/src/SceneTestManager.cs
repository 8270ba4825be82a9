/*
 * Immediate-mode GUI test menu for a scene. It first asks for Viking or Boss, then lists that
 * faction's avatar types from MatchMode.Parameters. On a pick it spawns the matching controller,
 * HUD, camera and effects objects. Awake hides the object named NAVIGATION, opens the faction menu
 * and creates the input module. OnGUI draws whichever menu _menuState names; after a spawn the
 * component destroys itself, so the menu runs once.
 */
using UnityEngine;

namespace TalviNix
{
    public class SceneTestManager : MonoBehaviour
    {
        public GameObject heroController;
        public GameObject heroHud;
        public GameObject heroCamera;
        public GameObject heroFxManager;

        public GameObject bossController;
        public GameObject bossHud;
        public GameObject bossCamera;
        public GameObject bossFxManager;

        public GameObject inputModule;

        /// <summary>
        /// None draws nothing, PlayerSelect shows the two faction buttons, and AvatarTypeSelect
        /// lists avatar types for _playerTypeSelected.
        /// </summary>
        private enum MenuState
        {
            None,
            PlayerSelect,
            AvatarTypeSelect
        }

        /// <summary>
        /// Faction picked in PlayerSelect; it decides which parameter list and which prefabs
        /// AvatarTypeSelect uses.
        /// </summary>
        private PlayerFaction _playerTypeSelected;

        /// <summary>
        /// Button size and gap in pixels, shared by both menus.
        /// </summary>
        private float buttonWidth = 230f;
        private float buttonHeight = 80f;
        private float buttonSpacing = 30f;

        private MenuState _menuState;

        private void Awake()
        {
            // GameObject.Find only returns active objects; if none is named NAVIGATION, nothing is
            // hidden.
            var navigation = GameObject.Find("NAVIGATION");

            if (navigation)
                navigation.SetActive(false);

            _menuState = MenuState.PlayerSelect;

            if(inputModule)
                Instantiate(inputModule);
        }

        private void OnGUI()
        {
            switch (_menuState)
            {
                case MenuState.PlayerSelect:
                    GUI.color = Color.black;
                    GUI.Box(new Rect(0, 0, Screen.width, Screen.height), "");

                    GUI.color = Color.green;
                    // The two buttons sit on either side of the screen center, each buttonSpacing
                    // away from it. On a 1920×1080 screen the Viking button starts at x = 960 −
                    // 230 − 30 = 700 and the Boss button at x = 990, both at y = 540 − 40 = 500.
                    if (GUI.Button(new Rect(Screen.width / 2 - buttonWidth - buttonSpacing, Screen.height / 2 - buttonHeight / 2f,
                        buttonWidth,
                        buttonHeight), "Viking"))
                    {
                        _playerTypeSelected = PlayerFaction.HERO;
                        _menuState = MenuState.AvatarTypeSelect;
                    }

                    GUI.color = Color.red;
                    if (GUI.Button(new Rect(Screen.width / 2 + buttonSpacing, Screen.height / 2 - buttonHeight / 2f,
                        buttonWidth,
                        buttonHeight), "Boss"))
                    {
                        _playerTypeSelected = PlayerFaction.BOSS;
                        _menuState = MenuState.AvatarTypeSelect;
                    }
                    
                    // Resets the GUI color so that later GUI drawing is not tinted red.
                    GUI.color = Color.white;
                    break;

                case MenuState.AvatarTypeSelect:
                    int newTypeButtonIndex;
                    PlayerParameters[] newTypesToDisplay;

                    switch (_playerTypeSelected)
                    {
                        case PlayerFaction.HERO:

                            newTypesToDisplay = MatchMode.Parameters.heroes;
                            // Returns -1 on every GUI call without a click, so nothing spawns
                            // until a button is pressed.
                            newTypeButtonIndex = AvatarSelectButtons(newTypesToDisplay);

                            if (newTypeButtonIndex != -1)
                            {
                                if (heroController)
                                {
                                    var spawnPosition = Vector3.zero;
                                    // If several HERO spawn points exist, the last one in the
                                    // array wins; with none, the hero spawns at the origin.
                                    var spawnPoints = FindObjectsOfType<SpawnPoint>();

                                    if (spawnPoints.Length > 0)
                                    {
                                        foreach (var sp in spawnPoints)
                                        {
                                            if (sp.playerType == PlayerFaction.HERO)
                                                spawnPosition = sp.transform.position;
                                        }
                                    }

                                    var player = Instantiate(heroController, spawnPosition, Quaternion.identity);
                                    // newTypeButtonIndex holds the avatarType value of the chosen
                                    // entry, not its position in the list.
                                    player.GetComponent<HeroController>().defaultAvatarType = newTypeButtonIndex;
                                }

                                if (heroHud)
                                    Instantiate(heroHud);

                                if (heroCamera)
                                    Instantiate(heroCamera);

                                if (heroFxManager)
                                    Instantiate(heroFxManager);

                                // Destroy(this) removes only this component, not its GameObject,
                                // so the menu never draws again.
                                _menuState = MenuState.None;
                                Destroy(this);
                            }

                            break;

                        case PlayerFaction.BOSS:
                            newTypesToDisplay = MatchMode.Parameters.bosses;
                            newTypeButtonIndex = AvatarSelectButtons(newTypesToDisplay);
                            
                            if (newTypeButtonIndex != -1)
                            {
                                if (bossController)
                                {
                                    var spawnPosition = Vector3.zero;
                                    // Mirrors the hero branch, using BOSS spawn points, the boss
                                    // prefabs and BossController.
                                    var spawnPoints = FindObjectsOfType<SpawnPoint>();

                                    if (spawnPoints.Length > 0)
                                    {
                                        foreach (var sp in spawnPoints)
                                        {
                                            if (sp.playerType == PlayerFaction.BOSS)
                                                spawnPosition = sp.transform.position;
                                        }
                                    }

                                    var player = Instantiate(bossController, spawnPosition, Quaternion.identity);
                                    player.GetComponent<BossController>().defaultAvatarType = newTypeButtonIndex;
                                }
                                
                                if (bossHud)
                                    Instantiate(bossHud);

                                if (bossCamera)
                                    Instantiate(bossCamera);

                                if (bossFxManager)
                                    Instantiate(bossFxManager);

                                _menuState = MenuState.None;
                                Destroy(this);
                            }
                            
                            break;
                    }

                    break;
            }
        }

        /// <summary>
        /// Draws one button per config in a vertical column and returns the avatarType of the
        /// clicked one, or -1 when none was clicked in this GUI call.
        /// </summary>
        private int AvatarSelectButtons(PlayerParameters[] playerConfigs)
        {
            GUI.color = Color.black;
            GUI.Box(new Rect(0, 0, Screen.width, Screen.height), "");

            for (int i = 0; i < playerConfigs.Length; ++i)
            {
                GUI.color = Color.green;
                // Button i's top edge is center − (n − 1)(h + s)/2 + (i − 1)(h + s). With 3
                // configs, h = 80 and s = 30 on a 1080-high screen, that gives 540 − 110 = 430, so
                // the buttons land at y = 320, 430 and 540.
                if (GUI.Button(new Rect(Screen.width / 2 - buttonWidth / 2f,
                    Screen.height / 2
                    - (((playerConfigs.Length - 1) * (buttonHeight + buttonSpacing)) / 2f)
                    + ((i - 1) * (buttonHeight + buttonSpacing)),
                    buttonWidth,
                    buttonHeight), playerConfigs[i].name))
                {
                    return playerConfigs[i].avatarType;
                }

                // Reached only after an unclicked button; a click returns early with green still
                // set.
                GUI.color = Color.white;
            }

            return -1;
        }
    }
}
