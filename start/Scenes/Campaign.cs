using System.Reflection;
using TalviNix.Gameplay;
using TalviNix.Inventory;
using TalviNix.Progression;
using TalviNix.UI;
using TalviNix.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Hosting;
using UnityEngine.UI;

namespace TalviNix.Start
{
    /// <summary>
    /// The campaign hub's places, as GameStateCampaign loads them by the scene names the boot scene gives it (State):
    /// Valhalla (the hero's hall: the gods' doors, a lore totem, the hero), each god's location (its blessing, opening
    /// the favour screen, and the way back to Valhalla) and Jotunheim (the boss's blessing). Each place holds the hall's
    /// menu manager with the screens the hub opens (HallsOfValhallaMenu with its pause button, the pause menu, the
    /// favour screen, the lore screen and the campaign loading screen). The data they read is in data/campaign.json
    /// (the hub camera's profile, the lore pages, the characters' progression profiles with the gods' blessing
    /// elements) and data/components_campaign.json (the hall's input actions, the screens' settings).
    /// </summary>
    public static class Campaign
    {
        public const string Valhalla = "Valhalla";
        public const string Jotunheim = "Jotunheim";
        public const string Bossgard = "Bossgard";

        /// <summary>Each god, its location's scene and the door leading there from Valhalla.</summary>
        private static readonly (ItemProvider god, TravelDestinations destination)[] _gods =
        {
            (ItemProvider.Freyja, TravelDestinations.FREYJA), (ItemProvider.Thor, TravelDestinations.THOR),
            (ItemProvider.Odin, TravelDestinations.ODIN), (ItemProvider.Loki, TravelDestinations.LOKI),
            (ItemProvider.Hel, TravelDestinations.HEL), (ItemProvider.Idun, TravelDestinations.IDUN),
        };

        public static string SceneOf(ItemProvider god) => god.ToString();

        /// <summary>The campaign state's prefab, holding the scene of each place.</summary>
        public static GameStateCampaign State()
        {
            var state = SceneContent.Prefab("GameStateCampaign", typeof(GameStateCampaign)).GetComponent<GameStateCampaign>();
            state.heroProgressionScene = Valhalla;
            state.bossProgressionScene = Jotunheim;
            state.bossgardScene = Bossgard;
            state.freyjaScene = SceneOf(ItemProvider.Freyja);
            state.thorScene = SceneOf(ItemProvider.Thor);
            state.odinScene = SceneOf(ItemProvider.Odin);
            state.lokiScene = SceneOf(ItemProvider.Loki);
            state.helScene = SceneOf(ItemProvider.Hel);
            state.idunScene = SceneOf(ItemProvider.Idun);
            return state;
        }

        public static void Register()
        {
            // The boss's pedestal geometry (blank art): a model with its animator.
            foreach (AvatarLobbyConfigurationBoss config in GameData.All<AvatarLobbyConfigurationBoss>())
            {
                GameObject lobby = SceneContent.Prefab(config.name + "Geometry");
                SceneContent.Child(lobby, "Model", typeof(Animator));
                typeof(AvatarLobbyConfigurationBoss).GetField("geometryPrefab", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(config, lobby);
            }
            foreach (LoreInfo lore in GameData.All<LoreInfo>())
                lore.graphics = new[] { Screens.BlankSprite() };
            _Valhalla().Register();
            foreach (var (god, _) in _gods) _GodLocation(god).Register();
            _Jotunheim().Register();
            _Bossgard().Register();
        }

        /// <summary>
        /// The hero's hall: a door for each god around the hall, the hero standing at the first (Freyja's) door, the lore
        /// totem beside it, where the hero comes back from Freyja's location, and the way out. The hero walks by the
        /// hall's axes (VikingHorizontal3RDP, VikingVeritcal3RDP) and interacts by VikingInteract3RDP.
        /// </summary>
        private static SceneContent _Valhalla()
        {
            var scene = new SceneContent(Valhalla);
            var manager = _Hall(scene);
            _HubCamera(scene);
            var hero = scene.Add("Hero", typeof(CharacterController), typeof(HallsOfFavorController));
            hero.tag = "Player";
            hero.GetComponent<HallsOfFavorController>().characterController = hero.GetComponent<CharacterController>();

            // The hall's way out, in its middle: interacting there teleports the hero off and leaves for the menu (under
            // the menu manager, whose teleporter it is).
            var exit = SceneContent.Child(manager.gameObject, "ExitTeleporter", typeof(HeroPlayerTeleporter));
            exit.transform.position = new Vector3(0f, 0f, -5f);
            manager.playerTeleporter = exit.GetComponent<HeroPlayerTeleporter>();
            var exitZone = _Zone(manager.gameObject, "HallExit");
            exitZone.transform.position = Vector3.zero;
            UnityEventTools.AddPersistentListener(exitZone.onPlayerInteract, manager.TeleportFromExit);

            for (int i = 0; i < _gods.Length; i++)
            {
                float angle = i * 360f / _gods.Length;
                Vector3 at = Quaternion.Euler(0f, angle, 0f) * new Vector3(0f, 0f, 15f);
                _GodDoor(scene, _gods[i].god, _gods[i].destination, at, Quaternion.Euler(0f, angle + 180f, 0f));
            }
            hero.transform.position = new Vector3(0f, 1f, 13f);
            _BossgardGate(scene);

            var totem = scene.Add("LoreTotem", typeof(InteractionTotemLore));
            totem.transform.position = new Vector3(5f, 0f, 11f);
            var lore = totem.GetComponent<InteractionTotemLore>();
            lore.loreParameters = GameData.Asset<ItemInfoList>("LoreList");
            // The totem's match trigger names the interacting player entity; no entity walks the hall (the hall's zone
            // is the one the hero enters), so the totem charges no one.
            lore.trigger = SceneContent.Child(totem, "PlayerTrigger", typeof(PlayerInteractionTrigger)).GetComponent<PlayerInteractionTrigger>();
            var zone = _Zone(totem, "InteractionZone");
            UnityEventTools.AddPersistentListener(zone.onPlayerInteract, lore.Interact);
            return scene;
        }

        /// <summary>A god's location: its blessing, whose animator's events open the favour screen, and the portal back.</summary>
        private static SceneContent _GodLocation(ItemProvider god)
        {
            var scene = new SceneContent(SceneOf(god));
            _Hall(scene);
            // The hall's menus pause the hub camera; the blessing's camera is the main one here.
            _HubCamera(scene, false);
            GameObject camera = scene.Add("BlessingCamera", typeof(GodBlessingCamera));
            camera.GetComponent<GodBlessingCamera>().myCam = _MainCamera(camera);

            GameObject root = scene.Add("GodBlessing", typeof(GodBlessing));
            var blessing = root.GetComponent<GodBlessing>();
            blessing.itemProvider = god;
            blessing.anim = _Animator(root, "BlessingAnimator", "GodBlessingAnimations", "Bless",
                MediaAssets.AnimationClip("Blessing", 3f, (0.5f, "AnimatorEvent", "FadeOut"), (1.5f, "AnimatorEvent", "Ready"), (2.5f, "AnimatorEvent", "Bless")));
            GameObject pedestal = SceneContent.Child(root, "Pedestal", typeof(CustomizationPedestalViking));
            blessing.pedestalViking = pedestal.GetComponent<CustomizationPedestalViking>();
            blessing.pedestalViking.rootGeometry = SceneContent.Child(pedestal, "Root").transform;
            blessing.characterGeoRoot = SceneContent.Child(root, "CharacterRoot").transform;
            blessing.itemsSlot = SceneContent.Child(root, "ItemsSlot").transform;
            blessing.campaignTravel = SceneContent.Child(root, "PortalToValhalla", typeof(CampaignTravelPortal)).GetComponent<CampaignTravelPortal>();
            blessing.campaignTravel.travelDestination = TravelDestinations.VALHALLA;
            return scene;
        }

        /// <summary>
        /// The boss's place: its blessing, whose animator's "Bless" event opens the god items' inventory (after the boss's
        /// greeting, as long as a god's blessing takes; the hall's pause button is on view until then).
        /// </summary>
        private static SceneContent _Jotunheim()
        {
            var scene = new SceneContent(Jotunheim);
            _Hall(scene);
            // The hall's menus pause the hub camera.
            _HubCamera(scene);
            GameObject root = scene.Add("BossBlessing", typeof(BossBlessing));
            var blessing = root.GetComponent<BossBlessing>();
            blessing.anim = _Animator(root, "BlessingAnimator", "BossBlessingAnimations", "Bless",
                MediaAssets.AnimationClip("BossBlessing", 3.5f, (0.5f, "AnimatorEvent", "Ready"), (3f, "AnimatorEvent", "Bless")));
            GameObject pedestal = SceneContent.Child(root, "Pedestal", typeof(CustomizationPedestalBoss));
            blessing.pedestalBoss = pedestal.GetComponent<CustomizationPedestalBoss>();
            blessing.pedestalBoss.rootGeometry = SceneContent.Child(pedestal, "Root").transform;
            blessing.characterGeoRoot = SceneContent.Child(root, "CharacterRoot").transform;
            blessing.itemsSlot = SceneContent.Child(root, "ItemsSlot").transform;
            return scene;
        }

        /// <summary>Valhalla's manager and its Bossgard gate (shown while no mode is selected), behind the hero on the way to the hall's middle.</summary>
        private static void _BossgardGate(SceneContent scene)
        {
            GameObject manager = scene.Add("ValhallaManager", typeof(ValhallaManager));
            GameObject gate = _Gate(manager, "BossgardGate", TravelDestinations.BOSSGARD);
            gate.transform.position = new Vector3(0f, 0f, 7f);
            manager.GetComponent<ValhallaManager>().bossgardGate = gate;
        }

        /// <summary>
        /// Bossgard, reached by Valhalla's gate: the hall's screens (the campaign loading screen its arrival fades out),
        /// the hero and, where the hero stands, the gate back to Valhalla.
        /// </summary>
        private static SceneContent _Bossgard()
        {
            var scene = new SceneContent(Bossgard);
            _Hall(scene);
            _HubCamera(scene);
            var hero = scene.Add("Hero", typeof(CharacterController), typeof(HallsOfFavorController));
            hero.tag = "Player";
            hero.GetComponent<HallsOfFavorController>().characterController = hero.GetComponent<CharacterController>();
            _Gate(scene.Add("Gates"), "ValhallaGate", TravelDestinations.VALHALLA);
            return scene;
        }

        /// <summary>A gate of the hub: the portal to the destination, taken by interacting in its zone.</summary>
        private static GameObject _Gate(GameObject parent, string name, TravelDestinations destination)
        {
            GameObject gate = SceneContent.Child(parent, name, typeof(CampaignTravelPortal));
            var portal = gate.GetComponent<CampaignTravelPortal>();
            portal.travelDestination = destination;
            UnityEventTools.AddBoolPersistentListener(_Zone(gate, "InteractionZone").onPlayerInteract, portal.ActivateTraveler, true);
            return gate;
        }

        /// <summary>The hall's menu manager and the screens it makes.</summary>
        private static HallsOfGodsMenuManager _Hall(SceneContent scene)
        {
            var manager = scene.Add("HallsOfGodsMenuManager", typeof(HallsOfGodsMenuManager)).GetComponent<HallsOfGodsMenuManager>();
            manager.menus.Add(_HallMenu());
            manager.menus.Add(_PauseMenu());
            manager.menus.Add(PauseMenus.Help());
            manager.menus.AddRange(PauseMenus.Settings());
            manager.menus.Add(_FavorMenu());
            manager.menus.Add(_LoreMenu());
            manager.menus.Add(LoadingScreen());
            // The inventory a blessing shows its reward in (the main menu's customization screen).
            manager.menus.Add(MenuScreens.InventoryMenu());
            _GodContexts(scene);
            return manager;
        }

        /// <summary>
        /// The gods' interaction context each hall holds (data/components_campaign.json: the god, the hero it applies to,
        /// exclusive access, a forced level), with its blessing's items (the god's "Blessing_" table) and the end of the
        /// interaction (the way back to Valhalla), handed to the progression as the hall wakes.
        /// </summary>
        private static void _GodContexts(SceneContent scene)
        {
            GameObject go = scene.Add("GodContexts", typeof(GodInteractionContext), typeof(GodContextsProvider));
            var context = go.GetComponent<GodInteractionContext>();
            context.dispatcher = SceneContent.Child(go, "BlessingItems", typeof(ItemDispatcher)).GetComponent<ItemDispatcher>();
            context.dispatcher.table = GameData.Asset<ItemDispatchTable>("Blessing_" + context.godId);
            GameObject end = SceneContent.Child(go, "EndInteraction", typeof(CampaignTravelPortal), typeof(UnityEventAction), typeof(ActionInitiator));
            var portal = end.GetComponent<CampaignTravelPortal>();
            portal.travelDestination = TravelDestinations.VALHALLA;
            var travel = end.GetComponent<UnityEventAction>();
            travel.OnRun = new UnityEvent();
            travel.OnStop = new UnityEvent();
            UnityEventTools.AddBoolPersistentListener(travel.OnRun, portal.ActivateTraveler, true);
            context.endInteractionInitiator = end.GetComponent<ActionInitiator>();
            context.endInteractionInitiator.actions = new Gameplay.Action[] { travel };
        }

        /// <summary>
        /// Hands the hall's contexts to the progression (ProgressionGods.ActivateContextProvider, which no game script
        /// calls) as the hall wakes, after the campaign state has opened every god and before the doors and blessings read them.
        /// </summary>
        private sealed class GodContextsProvider : MonoBehaviour
        {
            private void Awake() => GameManagers.Progression.Gods.ActivateContextProvider(gameObject);
        }

        /// <summary>The hub camera rig: the rig follows the hero, its height pivot holds the camera (the main one unless
        /// the place has its own).</summary>
        private static void _HubCamera(SceneContent scene, bool main = true)
        {
            GameObject rig = scene.Add("HallsOfFavorCamera", typeof(HallsOfFavorCamera));
            var camera = rig.GetComponent<HallsOfFavorCamera>();
            camera.heightPivot = SceneContent.Child(rig, "HeightPivot").transform;
            camera.myCam = main ? _MainCamera(camera.heightPivot.gameObject)
                : SceneContent.Child(camera.heightPivot.gameObject, "Camera", typeof(Camera)).GetComponent<Camera>();
        }

        private static Camera _MainCamera(GameObject parent)
        {
            GameObject camera = SceneContent.Child(parent, "MainCamera", typeof(Camera));
            camera.tag = "MainCamera";
            return camera.GetComponent<Camera>();
        }

        /// <summary>
        /// A god's door: its animator (the "Open" trigger plays the opening, whose "DoorOpen" event opens it), the
        /// teleporter and portal to the god's location, the place the hero stands on coming back, and the interaction
        /// zone in front of it (approach, depart, interact: try to open).
        /// </summary>
        private static void _GodDoor(SceneContent scene, ItemProvider god, TravelDestinations destination, Vector3 position, Quaternion rotation)
        {
            GameObject go = scene.Add("Door" + god, typeof(GodDoor));
            go.transform.position = position;
            go.transform.rotation = rotation;
            var door = go.GetComponent<GodDoor>();
            door.godType = god;
            door.doorAnim = _Animator(go, "DoorAnimator", "GodDoorAnimations", "Open",
                MediaAssets.AnimationClip("DoorOpening", 1f, (1f, "AnimatorEvent", "DoorOpen")));
            door.offsetTextureOverTime = new OffsetTextureOverTime[0];
            door.itemAvailable_Otot = new OffsetTextureOverTime[0];
            door.godTeleporter = SceneContent.Child(go, "Teleporter", typeof(HeroPlayerTeleporter)).GetComponent<HeroPlayerTeleporter>();
            door.godTeleporter.transform.localPosition = new Vector3(0f, 0f, -1f);
            door.campaignTravel = SceneContent.Child(go, "Portal", typeof(CampaignTravelPortal)).GetComponent<CampaignTravelPortal>();
            door.campaignTravel.travelDestination = destination;
            door.teleportFx = SceneContent.Child(go, "TeleportFx");
            door.backPanel = SceneContent.Child(go, "BackPanel");
            door.teleportDesiredOrigin = SceneContent.Child(go, "ArrivalPoint").transform;
            // Coming back, the hero stands beside the door, out of its zone (at Freyja's door: at the lore totem).
            door.teleportDesiredOrigin.localPosition = new Vector3(-5f, 1f, 3f);
            door.teleportDesiredOrigin.localRotation = Quaternion.identity;
            var zone = _Zone(go, "InteractionZone");
            zone.transform.localPosition = new Vector3(0f, 0f, 2f);
            UnityEventTools.AddPersistentListener(zone.onPlayerEnter, door.ApproachDoor);
            UnityEventTools.AddPersistentListener(zone.onPlayerExit, door.DepartDoor);
            UnityEventTools.AddPersistentListener(zone.onPlayerInteract, door.TryOpenTheDoor);
        }

        /// <summary>An interaction zone of the hall: a trigger box the hero walks into.</summary>
        private static InteractionTrigger _Zone(GameObject parent, string name)
        {
            GameObject zone = SceneContent.Child(parent, name, typeof(BoxCollider), typeof(InteractionTrigger));
            var box = zone.GetComponent<BoxCollider>();
            box.isTrigger = true;
            box.size = new Vector3(3f, 3f, 3f);
            var trigger = zone.GetComponent<InteractionTrigger>();
            trigger.onPlayerEnter = new UnityEvent();
            trigger.onPlayerExit = new UnityEvent();
            trigger.onPlayerInteract = new UnityEvent();
            return trigger;
        }

        /// <summary>An animator whose controller plays the clip when the trigger is set, sending its events to the receiver.</summary>
        private static Animator _Animator(GameObject parent, string name, string controllerName, string trigger, AnimationClip clip)
        {
            var animator = SceneContent.Child(parent, name, typeof(Animator), typeof(AnimatorEventReceiver)).GetComponent<Animator>();
            RuntimeAnimatorController controller = MediaAssets.AnimatorController(controllerName);
            MediaAssets.SetClips(controller, clip);
            MediaAssets.AddTriggerClip(controller, trigger, clip);
            animator.runtimeAnimatorController = controller;
            return animator;
        }

        /// <summary>The hall's screen: the interaction hint, and the pause button; back leaves it open (no back in its code).</summary>
        private static HallsOfValhallaMenu _HallMenu()
        {
            var menu = Screens.Menu<HallsOfValhallaMenu>(out GameObject prefab);
            menu.interactionTooltip = (RectTransform)SceneContent.Child(prefab, "InteractionTooltip").transform;
            menu.interactionTooltipMessage = SceneContent.Child(menu.interactionTooltip.gameObject, "Message", typeof(TextMeshProUGUI), typeof(LocalizedText)).GetComponent<LocalizedText>();
            menu.parser = SceneContent.Child(menu.interactionTooltip.gameObject, "Glyph", typeof(TextMeshProUGUI), typeof(TextMeshProGlyphParser)).GetComponent<TextMeshProGlyphParser>();
            Screens.Button(prefab, "Pause", menu.OnPause);
            menu.closeOnBack = false;
            return menu;
        }

        private static HallsOfGodsPauseMenu _PauseMenu()
        {
            var menu = Screens.Menu<HallsOfGodsPauseMenu>(out GameObject prefab);
            Screens.Back(menu, "Resume");
            Screens.Button(prefab, "BackToMainMenu", menu.OnMainMenu);
            Screens.Button(prefab, "Settings", menu.OnSettings);
            Screens.Button(prefab, "Help", menu.OnHelp);
            return menu;
        }

        /// <summary>The favour screen: the favour panel with its step buttons and slider, the buy, exit and confirm buttons.</summary>
        private static ReceiveGodFavorMenu _FavorMenu()
        {
            var menu = Screens.Menu<ReceiveGodFavorMenu>(out GameObject prefab);
            menu.favorPanel = SceneContent.Child(prefab, "FavorPanel");
            menu.decFavorBtn = Screens.Button(menu.favorPanel, "LessFavor", menu.DecrementFavor);
            menu.incFavorBtn = Screens.Button(menu.favorPanel, "MoreFavor", menu.IncrementFavor);
            Screens.Button(menu.favorPanel, "NoFavor", menu.DecrementEmptyFavor);
            Screens.Button(menu.favorPanel, "FullFavor", menu.IncrementFullFavor);
            menu.favorSlider = SceneContent.Child(menu.favorPanel, "FavorSlider", typeof(Slider)).GetComponent<Slider>();
            UnityEventTools.AddVoidPersistentListener(menu.favorSlider.onValueChanged, menu.ChangeFavor);
            menu.maskCurrentFavor = SceneContent.Child(menu.favorPanel, "CurrentFavor", typeof(Image)).GetComponent<Image>();
            menu.maskNewFavor = SceneContent.Child(menu.favorPanel, "NewFavor", typeof(Image)).GetComponent<Image>();
            menu.shardsAmount = Screens.Text(menu.favorPanel, "ShardsAmount");
            menu.currentLevelText = Screens.Text(menu.favorPanel, "CurrentLevel");
            menu.nextLevelText = Screens.Text(menu.favorPanel, "NextLevel");
            menu.buyBtn = Screens.Button(prefab, "BuyFavor", menu.GetFavor);
            menu.exitBtn = Screens.Back(menu, "LeaveBlessing").gameObject;
            menu.confirmBtn = Screens.Button(prefab, "ConfirmBlessing", menu.Confirm).gameObject;
            menu.infoGod = Screens.Text(prefab, "GodInfo");
            menu.cardsPanel = (RectTransform)SceneContent.Child(prefab, "Cards").transform;
            GameObject currency = SceneContent.Child(prefab, "Shards", typeof(CurrencyPanel));
            menu.currencyPanel = currency.GetComponent<CurrencyPanel>();
            menu.currencyPanel.textAmount = Screens.Text(currency, "Amount");
            return menu;
        }

        /// <summary>The lore screen: title and text, the image and model previews, the model's display.</summary>
        private static LoreMenu _LoreMenu()
        {
            var menu = Screens.Menu<LoreMenu>(out GameObject prefab);
            menu.localizedLoreTitle = SceneContent.Child(prefab, "Title", typeof(TextMeshProUGUI), typeof(LocalizedText)).GetComponent<LocalizedText>();
            menu.localizedLoreText = SceneContent.Child(prefab, "Text", typeof(TextMeshProUGUI), typeof(LocalizedText)).GetComponent<LocalizedText>();
            menu.imagePreviewParent = SceneContent.Child(prefab, "ImagePreview");
            menu.previewImage = SceneContent.Child(menu.imagePreviewParent, "Image", typeof(Image)).GetComponent<Image>();
            menu.modelPreviewParent = SceneContent.Child(prefab, "ModelPreview");
            menu.loadingParent = (RectTransform)SceneContent.Child(menu.modelPreviewParent, "Loading").transform;
            menu.geometryDisplayPrefab = Screens.Fill(SceneContent.Prefab("LoreGeometryDisplay", typeof(GeometryDisplay)).GetComponent<GeometryDisplay>()).gameObject;
            Screens.Back(menu, "CloseLore");
            return menu;
        }

        /// <summary>The item a god's blessing shows at a favour level-up: the new level's number in the god's colour.</summary>
        public static GameObject LevelUpItem()
        {
            GameObject prefab = SceneContent.Prefab("GodLevelUpItem", typeof(TextMesh), typeof(GodColorHelper), typeof(GodLevelUpItem));
            var item = prefab.GetComponent<GodLevelUpItem>();
            item.textMesh = prefab.GetComponent<TextMesh>();
            item.godColor = prefab.GetComponent<GodColorHelper>();
            return prefab;
        }

        /// <summary>The campaign's loading screen: a canvas group faded in and out, and its image.</summary>
        public static CampaignLoadingScreenMenu LoadingScreen()
        {
            var menu = Screens.Menu<CampaignLoadingScreenMenu>(out GameObject prefab);
            menu.loadingScreen = SceneContent.Child(prefab, "Image", typeof(Image)).GetComponent<Image>();
            return menu;
        }


    }
}
