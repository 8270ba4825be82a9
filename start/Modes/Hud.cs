using System;
using System.Collections.Generic;
using TalviNix.UI;
using UnityEngine;
using UnityEngine.UI;

namespace TalviNix.Start
{
    /// <summary>
    /// The match HUDs the modes' menu managers show (GameHUD and its kinds), each holding the widgets it drives (its
    /// widgets list: the HUD initializes them and hands them each avatar that registers), their parts filled as
    /// Screens.Fill makes them: the clock (the countdown before play, then the match's stopwatch, or the countdown of a
    /// round or of survival's life), the vikings' life, rage and ability bars, the boss's life bar, the
    /// portrait; the versus HUD with its team and player scores; the survival HUD with its duration, compass,
    /// interactions and deployables. The match's menu manager (MenuManager) holds the HUD, the loading screen, the
    /// pause menu and the help and the end of match banners.
    /// </summary>
    public static class Hud
    {
        /// <summary>The match's menu manager with the HUD and the other menus it makes.</summary>
        public static GameObject MenuManager(string name, GameHUD hud, params Menu[] menus)
        {
            return MenuManager(name, typeof(MatchMenuManager), hud, menus);
        }

        public static GameObject MenuManager(string name, Type managerType, GameHUD hud, params Menu[] menus)
        {
            GameObject prefab = SceneContent.Prefab(name, managerType);
            var manager = (MenuManager)prefab.GetComponent(managerType);
            manager.menus.Add(hud);
            manager.menus.Add(Modes.LoadingScreen());
            manager.menus.AddRange(menus);
            manager.menus.AddRange(PauseMenus.Settings());
            return prefab;
        }

        /// <summary>Boss vs Vikings' HUD: the boss's and the vikings' bars, gadgets and lives, its widgets and countdown.</summary>
        public static MatchHudLocal BossVsVikings()
        {
            // The respawn button the HUD copies for each local human viking (inactive, as a prefab's; the HUD shows each copy): pressed by the mouse or the player's action.
            return _Hud<MatchHudLocal>("MatchHudLocal", "CountdownSprites", WidgetClock.ClockUpdateType.TimerType.stopwatch, hud =>
                {
                    hud.respawnButton = SceneContent.Child(hud.gameObject, "RespawnButton", typeof(Image), typeof(Button), typeof(UIButton), typeof(GlyphInputModeOverride));
                    hud.respawnButton.GetComponent<UIButton>().submitAction = "UIPlayerRespawn";
                    hud.respawnButton.SetActive(false);
                    // Where the streamer's host panel is placed (Streamer.cs).
                    hud.containers = new[] { _Container(hud.gameObject, "Streamer") };
                },
                typeof(WidgetClock), typeof(WidgetVikingLifeBar), typeof(WidgetVikingRageBar), typeof(WidgetVikingAbilityBar),
                typeof(WidgetBossLifeBar), typeof(WidgetPortrait));
        }

        /// <summary>
        /// Vikings vs Vikings' HUD: a container for each team's scores (the team score widgets in them) and one for a
        /// match of other teams, the player score row it copies into them, the clock and the viking's bars.
        /// </summary>
        public static VersusHud VikingsVsVikings()
        {
            return _Hud<VersusHud>("VersusHUD", null, WidgetClock.ClockUpdateType.TimerType.coutdown, hud =>
            {
                GameObject go = hud.gameObject;
                hud.containers = new[] { _Container(go, "Streamer"), _Container(go, "Team1"), _Container(go, "Team2"), _Container(go, "Players") };
                hud.teamScoreWidgets = new WidgetVersusTeamScore[2];
                for (int team = 1; team <= 2; team++)
                {
                    var widget = Screens.Fill(SceneContent.Child(hud.containers[team].gameObject, "TeamScore" + team, typeof(WidgetVersusTeamScore)).GetComponent<WidgetVersusTeamScore>());
                    widget.teamId = team;
                    hud.teamScoreWidgets[team - 1] = widget;
                }
                hud.playerScorePrefab = Screens.Fill(SceneContent.Child(go, "PlayerScore", typeof(WidgetVersusPlayerScore)).GetComponent<WidgetVersusPlayerScore>());
            }, typeof(WidgetClock), typeof(WidgetVikingLifeBar), typeof(WidgetVikingRageBar), typeof(WidgetVikingAbilityBar), typeof(WidgetPortrait));
        }

        /// <summary>Survival's HUD: the match's duration, the compass, the interactions, the deployables and the hero's bars.</summary>
        public static SurvivalHud Survival()
        {
            return _Hud<SurvivalHud>("SurvivalHud", null, WidgetClock.ClockUpdateType.TimerType.coutdown, hud => hud.widgets.Add(_Deployables(hud.gameObject)),
                typeof(WidgetSurvivalDuration), typeof(WidgetCompass), typeof(WidgetInteractions),
                typeof(WidgetVikingLifeBar), typeof(WidgetVikingRageBar), typeof(WidgetVikingAbilityBar), typeof(WidgetPortrait));
        }

        /// <summary>
        /// The deployables' widget: the slot it copies for each deployable held (its root is the deployable's icon), which
        /// it moves under its active parent while selected and under its inactive parent otherwise.
        /// </summary>
        private static WidgetDeployableInventory _Deployables(GameObject parent)
        {
            var widget = SceneContent.Child(parent, nameof(WidgetDeployableInventory), typeof(WidgetDeployableInventory)).GetComponent<WidgetDeployableInventory>();
            widget.itemPrefab = SceneContent.Child(widget.gameObject, "Deployable", typeof(Image), typeof(WidgetDeployableItem)).GetComponent<WidgetDeployableItem>();
            widget.itemPrefab.itemIcon = widget.itemPrefab.GetComponent<Image>();
            Screens.Fill(widget.itemPrefab, 1);
            return Screens.Fill(widget);
        }

        /// <summary>
        /// The HUD each avatar carries in the world (its configuration's HUD prefab): the boss's faces the camera; a
        /// viking's holds its life and rage bars (copied from their prefabs under their parents, in its colour) and its
        /// base sprite.
        /// </summary>
        public static void AvatarHuds()
        {
            foreach (BossAvatarConfiguration boss in GameData.All<BossAvatarConfiguration>())
                if (boss.hudPrefab == null) boss.hudPrefab = SceneContent.Prefab("AvatarHud_Boss", typeof(AvatarHud_Boss));
            foreach (HeroAvatarConfiguration hero in GameData.All<HeroAvatarConfiguration>())
            {
                if (hero.hudPrefab != null) continue;
                GameObject prefab = SceneContent.Prefab("AvatarHud_Hero", typeof(AvatarHud_Hero));
                var hud = prefab.GetComponent<AvatarHud_Hero>();
                hud.healthBarPrefab = Screens.Fill(SceneContent.Prefab("HealthBar", typeof(Lifebar)).GetComponent<Lifebar>()).gameObject;
                hud.rageBarPrefab = Screens.Fill(SceneContent.Prefab("RageBar", typeof(SegmentedLifebar)).GetComponent<SegmentedLifebar>()).gameObject;
                hud.baseSpritePrefab = SceneContent.Prefab("BaseSprite", typeof(SpriteRenderer));
                hero.hudPrefab = Screens.Fill(hud).gameObject;
            }
        }

        /// <summary>The HUD on its canvas, its parts filled, its countdown's sprites and its widgets (in its list).</summary>
        private static T _Hud<T>(string name, string countdownSprites, WidgetClock.ClockUpdateType.TimerType playClock, Action<T> parts,
            params Type[] widgets) where T : GameHUD
        {
            GameObject prefab = SceneContent.Prefab(name, typeof(Canvas), typeof(CanvasGroup), typeof(T));
            var hud = prefab.GetComponent<T>();
            if (hud is MatchHud match && countdownSprites != null) match.countdownSet = GameData.Asset<SpriteSet>(countdownSprites);
            if (hud is MatchHudLocal local) local.canvasGroup = prefab.GetComponent<CanvasGroup>();
            parts?.Invoke(hud);
            foreach (Type type in widgets)
                hud.widgets.Add(Screens.Fill((HUDWidget)SceneContent.Child(prefab, type.Name, type).GetComponent(type)));
            _LevelUp(hud);
            if (prefab.GetComponentInChildren<WidgetClock>() is WidgetClock clock) clock.updateTypes = new[]
            {
                _Clock(MatchManager.State.COUNTDOWN, WidgetClock.ClockUpdateType.TimerType.coutdown),
                _Clock(MatchManager.State.PLAY, playClock),
            };
            return Screens.Fill(hud);
        }

        /// <summary>
        /// The level-up widgets every HUD holds: the icon of each level-up condition its player reached (with the level
        /// reached) and the feed's line for the local player's level-up, shown a few seconds.
        /// </summary>
        private static void _LevelUp(GameHUD hud)
        {
            _LevelUpSprites();
            var icons = Screens.Fill(SceneContent.Child(hud.gameObject, nameof(WidgetLevelUpHUD), typeof(WidgetLevelUpHUD)).GetComponent<WidgetLevelUpHUD>());
            icons.extraIconPrefab.hideZero = false;
            var feed = Screens.Fill(SceneContent.Child(hud.gameObject, nameof(WidgetLevelUpFeed), typeof(WidgetLevelUpFeed)).GetComponent<WidgetLevelUpFeed>());
            feed.entryPrefab.fadeOutCurve = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(4f, 1f), new Keyframe(5f, 0f));
            hud.widgets.Add(icons);
            hud.widgets.Add(feed);
        }

        /// <summary>
        /// The survival report's level-up icons: one per level-up condition of the data (its index in the level-up manager's
        /// list), each showing the level the hero reached.
        /// </summary>
        public static WidgetLevelUpHUD.PreconfiguredIcon[] LevelUpIcons(GameObject parent)
        {
            _LevelUpSprites();
            var conditions = GameData.All<TalviNix.LevelUp.LevelUpCondition>();
            var icons = new WidgetLevelUpHUD.PreconfiguredIcon[conditions.Count];
            for (int i = 0; i < icons.Length; i++)
            {
                var icon = Screens.Fill(SceneContent.Child(parent, "LevelUpIcon" + i, typeof(HudExtraIcon)).GetComponent<HudExtraIcon>());
                icon.hideZero = false;
                icons[i] = new WidgetLevelUpHUD.PreconfiguredIcon { conditionIdx = i, extraIcon = icon };
            }
            return icons;
        }

        /// <summary>Art is blank: a level-up condition without an icon gets a blank sprite (an icon shows only with a sprite).</summary>
        private static void _LevelUpSprites()
        {
            foreach (var condition in GameData.All<TalviNix.LevelUp.LevelUpCondition>())
                if (condition.levelUpIcon == null) condition.levelUpIcon = Screens.BlankSprite();
        }

        private static WidgetClock.ClockUpdateType _Clock(MatchManager.State state, WidgetClock.ClockUpdateType.TimerType timer)
            => new WidgetClock.ClockUpdateType { matchState = state, timerType = timer };

        private static RectTransform _Container(GameObject parent, string name)
            => (RectTransform)SceneContent.Child(parent, name).transform;
    }
}
