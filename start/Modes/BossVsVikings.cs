using System;
using TalviNix.Assets;
using TalviNix.Inventory;
using TalviNix.Progression;
using TalviNix.UI;
using UnityEngine;

namespace TalviNix.Start
{
    /// <summary>
    /// Boss vs Vikings (data/mode_bossvsvikings.json, data/components_bossvsvikings.json): the local room, the managers
    /// package with the mode, its loot policy, the streamer manager (Streamer.cs) and the match-level events and their
    /// announcer (on the match manager's relay; their parameters GameplayEvents), the lobby, and for each arena of the
    /// game's scene list its game map (the map manager, a spawn point for each hero slot and one for the boss, the end
    /// cinematics' helpers) and its host map (empty).
    /// </summary>
    public static class BossVsVikings
    {
        public const string Name = "BossVsVikings";

        public static void Register()
        {
            var mode = Modes.Add<BossVsVikingsMode>(Name, typeof(LocalGameRoom), typeof(LootPolicy), typeof(TwitchManager),
                typeof(GameEvents), typeof(GameEventsAnnouncer));
            Streamer.Setup(mode.GetComponent<TwitchManager>());
            Modes.Lobby(Modes.LobbyMap(mode), typeof(LobbyMenuManager), GameData.Asset<GameModeInfo>("Item_" + Name)).Register();
            _MatchAssets(GameData.Asset<MatchAssets>(mode.assets.asset.name));
            _BossGadgets();
            Hud.AvatarHuds();

            for (int i = 0; i < Modes.GameScenes.Count; i++)
            {
                SceneContent map = Modes.GameMap(mode.gameMapPrefix + i, 4, 1);
                // The end cinematics' helpers: their set (shown when the cinematic plays) and the heroes' stand-in.
                Screens.Fill(map.Add("HeroWinCutscene", typeof(Utils.Cutscene_HeroWinHelper)).GetComponent<Utils.Cutscene_HeroWinHelper>());
                Screens.Fill(map.Add("BossWinCutscene", typeof(Utils.Cutscene_BossWinHelper)).GetComponent<Utils.Cutscene_BossWinHelper>());
                _Hazards(map);
                OnlineScreens.AddToMap(map);
                map.Register();
                new SceneContent(mode.hostMapPrefix + i).Register();
            }
            CustomGame.Register(mode);
        }

        /// <summary>
        /// The troll's end cinematic models and its gadgets, which the boss's HUD follows (data/avatars.json: their
        /// parameters): its primary gadget (enrage), its secondary (regeneration) and its arena hazards' activator, each
        /// with the effect its master adds (in the troll's manifest, which its spawn registers).
        /// </summary>
        private static void _BossGadgets()
        {
            var troll = GameData.Asset<BossAvatarConfiguration>("AvatarConfig_Troll");
            var manifest = ScriptableObject.CreateInstance<PrefabsManifest>();
            manifest.name = "BossGadgets";
            // The troll as the end cinematics show it, winning or losing (an animated model).
            GameObject cutsceneTroll = SceneContent.Prefab("TrollCutscene", typeof(GeometryCustomizationHelper));
            SceneContent.Child(cutsceneTroll, "Model", typeof(Animator));
            troll.geoCutsceneWin = troll.geoCutsceneWinUpgraded = troll.geoCutsceneLose = troll.geoCutsceneLoseUpgraded = cutsceneTroll;
            troll.primaryGadget = _Gadget("BossGadget_Enrage", typeof(BossGadget_Enrage), typeof(BossGadgetEffect_Enrage), out GameObject enrage);
            troll.secondaryGadget = _Gadget("BossGadget_Regen", typeof(BossGadget_Regen), typeof(BossGadgetEffect_Regen), out GameObject regen);
            troll.hazardActivator = _Gadget("BossGadget_Hazard", typeof(BossArenaGadget), typeof(BossArenaGadgetEffect), out GameObject hazard);
            manifest.prefabs = new[] { enrage, regen, hazard };
            var manifests = new System.Collections.Generic.List<AssetManifest>(troll.manifests.list) { manifest };
            troll.manifests.list = manifests.ToArray();
        }

        /// <summary>
        /// The arena's hazards, which the boss's hazard activator sets off (BossArenaActorController): a damage area over
        /// the arena, where the bots fight (a DamageOverTimeActor the boss activates, data/components_bossvsvikings.json: a scene
        /// actor, hasSceneGeometry, which an online host networks and so starts; its damage, rate and boss cooldown are
        /// Hazard_Arena in data/mode_bossvsvikings.json).
        /// </summary>
        private static void _Hazards(SceneContent map)
        {
            GameObject arena = map.Add("ArenaActors", typeof(BossArenaActorController));
            GameObject hazard = SceneContent.Child(arena, "Hazard", typeof(DamageOverTimeActor));
            DamageTrigger area = Avatars.Trigger(hazard, "DamageArea", 12f);
            area.damageRate = DamageRate.Continuous;
            area.damageType = DamageType.Environment;
            hazard.GetComponent<DamageOverTimeActor>().damageArea = area.gameObject;
            arena.GetComponent<BossArenaActorController>().bossActivableActors = new[] { hazard };
        }

        private static GameObject _Gadget(string name, Type gadgetType, Type effectType, out GameObject effect)
        {
            effect = SceneContent.Prefab(name + "Effect", effectType);
            GameObject gadget = SceneContent.Prefab(name, gadgetType);
            var item = gadget.GetComponent<AvatarItem>();
            item.parameters = new DataAssetReference { name = name };
            item.itemEffect = new PrefabAssetReference { name = effect.name };
            return gadget;
        }

        /// <summary>
        /// What INIT and END make from the match assets: the camera rig, the effects manager, the heroes' and boss's
        /// victory cinematics (which show the end banner), the match's prefabs (registered at INIT) and the menu manager
        /// INIT makes (the HUD, the pause menu and its help, the end cinematics' banner).
        /// </summary>
        private static void _MatchAssets(MatchAssets assets)
        {
            assets.cameraRig = Modes.PlatformAsset(Modes.CameraRig());
            assets.fxManager = SceneContent.Prefab("FxManager", typeof(GameFxManager));
            assets.heroCinematic = Modes.PlatformAsset(Modes.Cinematic("HeroesWinCinematic", typeof(EndGameCutscene_HeroesWin)));
            GameObject bossWin = Modes.Cinematic("BossWinCinematic", typeof(EndGameCutscene_BossWin));
            bossWin.GetComponent<EndGameCutscene_BossWin>().heroesPositions = new Transform[4];
            for (int i = 0; i < 4; i++) bossWin.GetComponent<EndGameCutscene_BossWin>().heroesPositions[i] = SceneContent.Child(bossWin, "HeroPosition" + i).transform;
            assets.bossCinematic = Modes.PlatformAsset(bossWin);
            assets.manifests.list = new AssetManifest[] { Modes.MatchPrefabs() };
            // Back leaves the cutscene's banner on view (no back in its code), as it leaves the awards.
            var cutscene = Screens.Menu<CutsceneHUD_Menu>();
            cutscene.closeOnBack = false;
            assets.hudManager = Hud.MenuManager("BossVsVikingsMenuManager", Hud.BossVsVikings(), PauseMenus.Match(), PauseMenus.Help(), cutscene);
        }
    }
}
