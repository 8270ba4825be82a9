using System.Collections.Generic;
using Rewired;
using Rewired.Data;
using TalviNix.UI;
using UnityEngine;
using UnityEngine.Hosting;
using UnityEngine.UI;
using Xunit;

namespace TalviNix.Tests
{
    /// <summary>The menu stack driven through the game's help menus.</summary>
    public class MenuTests
    {
        private static readonly List<string> _calls = new List<string>();

        /// <summary>The game's help menus, noting each hook before running the game's own.</summary>
        private class VikingsHelpProbe : HelpMenuVikings
        {
            public override void OnSetup(MenuParameters parameters) { _calls.Add("Vikings.OnSetup"); base.OnSetup(parameters); }
            public override void OnActivate() { _calls.Add("Vikings.OnActivate"); base.OnActivate(); }
            public override void OnDeactivate() { _calls.Add("Vikings.OnDeactivate"); base.OnDeactivate(); }
            public override void OnBackPressed() { _calls.Add("Vikings.OnBackPressed"); base.OnBackPressed(); }
        }

        private class AttackHelpProbe : HelpMenuVikingsAttack
        {
            public override void OnSetup(MenuParameters parameters) { _calls.Add("Attack.OnSetup"); base.OnSetup(parameters); }
            public override void OnActivate() { _calls.Add("Attack.OnActivate"); base.OnActivate(); }
            public override void OnDeactivate() { _calls.Add("Attack.OnDeactivate"); base.OnDeactivate(); }
            public override void OnBackPressed() { _calls.Add("Attack.OnBackPressed"); base.OnBackPressed(); }
        }

        public MenuTests()
        {
            Host.Boot();
            Host.LogToConsole = false;
            _calls.Clear();
        }

        [Fact]
        public void BackClosesTheSubmenuOpenedOverItsMenuAndReactivatesThatMenu()
        {
            var input = new UserData();
            input.AddActionCategory(0, "User Interface");
            input.AddAction(3, MenuManager.c_backAction, InputActionType.Button, 0);
            Host.RegisterScene("Managers", () =>
            {
                new GameObject("Rewired Input Manager").AddComponent<Rewired.InputManager>().userData = input;
            });
            Host.LoadScene("Managers");

            GameObject vikingsPrefab = Host.NewAsset("HelpMenuVikings");
            var vikings = vikingsPrefab.AddComponent<VikingsHelpProbe>();
            vikings.submenuButtons = new Button[2];
            for (int i = 0; i < 2; i++)
            {
                vikings.submenuButtons[i] = new GameObject("Submenu" + i, typeof(RectTransform)).AddComponent<Button>();
                vikings.submenuButtons[i].transform.SetParent(vikingsPrefab.transform);
            }
            vikings.returnButton = new GameObject("Return", typeof(RectTransform)).AddComponent<Button>();
            vikings.returnButton.transform.SetParent(vikingsPrefab.transform);
            GameObject attackPrefab = Host.NewAsset("HelpMenuVikingsAttack");
            attackPrefab.AddComponent<AttackHelpProbe>();

            var manager = new GameObject("Menus").AddComponent<MenuManager>();
            manager.menus.Add(vikings);
            manager.menus.Add(attackPrefab.GetComponent<AttackHelpProbe>());
            Host.Frame();

            HelpMenuVikings help = SimpleMenu<HelpMenuVikings>.Show();
            // Entering the "attack" category opens its submenu over the help menu.
            help.submenuButtons[1].onClick.Invoke();
            Assert.False(help.returnButton.gameObject.activeSelf);
            Host.Frame();

            ReInput.players.SystemPlayer.SetButtonValue(MenuManager.c_backAction, true);
            Host.Frame();

            Assert.Equal(new[]
            {
                "Vikings.OnSetup", "Vikings.OnActivate",
                "Vikings.OnDeactivate", "Attack.OnSetup", "Attack.OnActivate",
                "Attack.OnBackPressed", "Attack.OnDeactivate", "Vikings.OnActivate",
            }, _calls);
            Assert.Null(Menu<HelpMenuVikingsAttack>.Instance);
            Assert.True(Menu<HelpMenuVikings>.IsOpen());
            Assert.True(help.returnButton.gameObject.activeSelf);
        }
    }
}
