/*
 * Starts a game mode that the user owns. If the user's items include the mode's item, Launch uses
 * it, sets the loading screen content, calls Room.CreateGame, then sets the content back to
 * screenContent and closes all menus; otherwise it does nothing.
 */
using TalviNix.Inventory;
using TalviNix.UI;
using UnityEngine;

namespace TalviNix
{
    public class UIGameModeLauncher : MonoBehaviour
    {
        public GameModeInfo modeInfo;
        public LoadingScreenContent screenContent;

        public void Launch()
        {
            if (modeInfo)
            {
                Item item = GameManagers.Inventory.GetUserItems().GetItem(modeInfo);

                if(item != null)
                {
                    item.Use();

                    VideoManager.Instance.LoadingScreenContent = screenContent ?? gameObject.AddComponent<LoadingScreenContent>();
                    GameManagers.Room.CreateGame();
                    
                    VideoManager.Instance.LoadingScreenContent = screenContent;
                    MenuManager.CloseAllMenus();
                    
                }
            }
        }
    }
}
