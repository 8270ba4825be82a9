using System.Collections.Generic;
using System.Linq;
using TalviNix.Assets;
using TalviNix.Inventory;
using TalviNix.UI;
using TalviNix.Utils;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Hosting;
using UnityEngine.UI;

namespace TalviNix.Start
{
    /// <summary>
    /// Survival (data/mode_survival.json, data/components_survival.json): the single-player room (it launches the mode
    /// with no lobby map), the managers package with the mode, its character collection and loot policy (its rule: the
    /// match's loot, given when the match lasted long enough), the match assets' prefabs (the game camera rig, the
    /// character selection rig, the effects manager, the win and loss loading screens' contents, the survival menu
    /// manager with its menus, which INIT makes, and the prefabs INIT registers: every match's and the player's
    /// inventory and deployer), what its human hero needs, and for each map of the mode's list its scene. The mode's map
    /// obstacles are left out (their prefab name is empty).
    /// </summary>
    public static class Survival
    {
        public const string Name = "Survival";

        public static void Register()
        {
            var mode = Modes.Add<SurvivalMode>(Name, typeof(SinglePlayerGameRoom), typeof(LootPolicy), typeof(CharacterCollection));
            mode.GetComponent<LootPolicy>().rules = new[] { GameData.Asset<LootPolicyRule>("LootRule_" + Name) };

            var assets = GameData.Asset<SurvivalMatchAssets>(mode.assets.asset.name);
            assets.hudManager = _MenuManager();
            assets.fxManager = SceneContent.Prefab("SurvivalFxManager", typeof(GameFxManager));
            assets.cameraRig = Modes.PlatformAsset(_CameraRig());
            assets.alternateCameraRig = Modes.PlatformAsset(SceneContent.Prefab("SurvivalCharacterSelectionRig", typeof(Camera)));
            assets.heroCinematic = Modes.PlatformAsset(SceneContent.Prefab("SurvivalWinScreen", typeof(LoadingScreenContent)));
            assets.bossCinematic = Modes.PlatformAsset(SceneContent.Prefab("SurvivalLossScreen", typeof(LoadingScreenContent)));
            var prefabs = ScriptableObject.CreateInstance<PrefabsManifest>();
            prefabs.name = "SurvivalPrefabs";
            prefabs.prefabs = new[]
            {
                SceneContent.Prefab(mode.inventoryPrefab.name, typeof(PlayerInventory)),
                // The frostbite the hero gets when the match's time is up (data/mode_survival.json).
                SceneContent.Prefab("FrostbiteModifier", typeof(Modifier_Frostbite)),
                SceneContent.Prefab("FrostbiteModifierEffect", typeof(ModifierEffect_Frostbite)),
            }.Concat(_Minion()).Concat(_Deployer()).ToArray();
            assets.manifests.list = new AssetManifest[] { Modes.MatchPrefabs(), prefabs };

            _Heroes();

            GameMapList maps = GameData.Asset<GameMapList>("Maps_" + Name);
            for (int i = 0; i < maps.Length; i++) _Map(maps[i].name, mode).Register();
        }

        /// <summary>The match's camera rig: the third-person camera behind the hero, which the hero's look input turns.</summary>
        private static GameObject _CameraRig()
        {
            GameObject rig = SceneContent.Prefab("SurvivalCameraRig");
            SceneContent.Child(rig, "GameCamera", typeof(Camera), typeof(ThirdPersonVikingCamera));
            return rig;
        }

        /// <summary>
        /// What the mode's human hero needs beside the avatars: the third-person controller the character manager gives
        /// a local human in a third-person mode (the hero controller and the third-person input), and each hero's lobby
        /// configuration (data/mode_survival.json, listed in the avatars database) with its lobby geometries (a model
        /// with its customization helper and animator).
        /// </summary>
        private static void _Heroes()
        {
            GameData.Asset<PlayerControllerConfiguration>("PlayerControllers").players.Find(p => p.faction == PlayerFaction.HERO)
                .thirdPersonControllerPrefab = SceneContent.Prefab("HeroThirdPersonController", typeof(Rigidbody), typeof(CapsuleCollider),
                    typeof(HeroController), typeof(HeroInput3RDPerson));

            foreach (AvatarLobbyConfigurationHero config in GameData.All<AvatarLobbyConfigurationHero>())
            {
                GameObject lobby = SceneContent.Prefab(config.name + "Geometry", typeof(Progression.GeometryCustomizationHelper));
                SceneContent.Child(lobby, "Model", typeof(Animator));
                Screens.Set(config, "geometryPrefabLobby", lobby);
                Screens.Set(config, "geometryPrefabSimple", lobby);
            }
        }

        /// <summary>
        /// The map: a game map with a hero spawn point, its map manager holding the transforms the mode looks up by name
        /// (the character selection rig's root, the obstacles' parent) and the attachment it puts on the player; its totems,
        /// and its monster director with the spawner it feeds.
        /// </summary>
        private static SceneContent _Map(string sceneName, SurvivalMode mode)
        {
            SceneContent scene = Modes.GameMap(sceneName, 1, 0);
            GameObject map = scene.Objects.Find(o => o.GetComponent<MapManager>() != null);
            // The tips the player is given while learning (data/components_survival.json: what each says and its hint id).
            scene.Add("PlayerAutoTips", typeof(PlayerAutoTipsMovement), typeof(PlayerAutoTipsAttack), typeof(PlayerAutoTipsTimeSpent));
            map.GetComponent<MapManager>().attachment = SceneContent.Child(map, "PlayerAttachment", typeof(PlayerAttachment)).GetComponent<PlayerAttachment>();
            _Totems(scene);
            // The deployables' loot sites: one where the hero spawns, one 10 m behind it.
            _LootSite(scene, "Item_Barricade", new Vector3(-4.5f, 0f, -10f));
            _LootSite(scene, "Item_Spikes", new Vector3(-4.5f, 0f, -20f));
            // The monster director (data/components_survival.json: its table and timed rule) starts the player's spawner
            // (tagged as the player), 25 m ahead of the hero, at PLAY and feeds it a population each time the rule fires.
            GameData.Read(scene.Add("MonsterDirector", typeof(MonsterDirector)).GetComponent<MonsterDirector>());
            GameObject spawner = scene.Add("MonsterSpawner", typeof(LocationSampleArea), typeof(PopulationSpawner));
            spawner.tag = "Player";
            spawner.transform.position = new Vector3(0f, 0f, 25f);
            spawner.transform.rotation = Quaternion.Euler(0f, 180f, 0f);
            spawner.GetComponent<PopulationSpawner>().spawnArea = spawner.GetComponent<LocationSampleArea>();
            var transforms = GameData.Read(map.AddComponent<TransformsCollection>());
            transforms.taggedTransforms = new[]
            {
                _Tagged(map, mode.chrSelectionRootName), _Tagged(map, mode.mapObstaclesParentTransformName),
            };
            return scene;
        }

        /// <summary>
        /// The interaction director, which at PLAY places a totem of each kind of its rules (one each) at a free spawner of
        /// that kind: the toll totem 10 m ahead of the hero's spawn, the life, fire and attributes totems 20, 30 and 40 m
        /// behind it (beyond the deployables' loot sites).
        /// </summary>
        private static void _Totems(SceneContent scene)
        {
            var director = scene.Add("InteractionDirector", typeof(InteractionDirector)).GetComponent<InteractionDirector>();
            var totems = new (System.Type type, Vector3 at)[]
            {
                (typeof(InteractionTotemGeneric), new Vector3(-4.5f, 0f, 0f)), (typeof(InteractionTotemHP), new Vector3(-4.5f, 0f, -30f)),
                (typeof(InteractionTotemFire), new Vector3(-4.5f, 0f, -40f)), (typeof(InteractionTotemAttributes), new Vector3(-4.5f, 0f, -50f)),
            };
            director.rules = new InteractionSpawnRule[totems.Length];
            for (int i = 0; i < totems.Length; i++)
            {
                var type = ScriptableObject.CreateInstance<InteractionType>();
                type.name = totems[i].type.Name;
                type.prefabs = new[] { _Totem(totems[i].type) };
                var rule = ScriptableObject.CreateInstance<InteractionSpawnRule>();
                rule.type = type;
                rule.maxCount = 2;
                director.rules[i] = rule;
                GameObject spawner = scene.Add(type.name + "Spawner", typeof(InteractionSpawner));
                spawner.transform.position = totems[i].at;
                spawner.GetComponent<InteractionSpawner>().types = new[] { type };
                spawner.GetComponent<InteractionSpawner>().interact = new UnityEngine.Events.UnityEvent();
            }
        }

        /// <summary>
        /// A totem paid in shards: its events, its trigger zone (3 m, on a kinematic body) where the hero's interact
        /// action uses it, and the parts its code references (the life's and the fire's liquid animator).
        /// </summary>
        private static GameObject _Totem(System.Type totemType)
        {
            GameObject prefab = SceneContent.Prefab(totemType.Name, totemType);
            // Its prices (data/components_survival.json).
            var totem = (InteractionTotem)GameData.Read(prefab.GetComponent(totemType));
            totem.currencyItem = GameData.Asset<ItemInfo>("Item_Shards");
            totem.use = new UnityEngine.Events.UnityEvent();
            totem.empty = new UnityEngine.Events.UnityEvent();
            totem.denied = new UnityEngine.Events.UnityEvent();
            totem.trigger = _Zone(prefab);
            UnityEventTools.AddPersistentListener(totem.trigger.onPlayerInteract, totem.Interact);
            if (totem is InteractionTotemAttributes attributes) attributes.interactionTrigger = totem.trigger;
            // The life and fire totems' liquid, whose animator drains as their stock is bought.
            Screens.Fill(totem);
            return prefab;
        }

        /// <summary>An interaction trigger zone (3 m, on a kinematic body) where the hero's interact action is heard.</summary>
        private static PlayerInteractionTrigger _Zone(GameObject parent)
        {
            GameObject zone = SceneContent.Child(parent, "Trigger", typeof(BoxCollider), typeof(Rigidbody), typeof(PlayerInteractionTrigger));
            zone.GetComponent<BoxCollider>().isTrigger = true;
            zone.GetComponent<BoxCollider>().size = new Vector3(3f, 3f, 3f);
            zone.GetComponent<Rigidbody>().isKinematic = true;
            var trigger = zone.GetComponent<PlayerInteractionTrigger>();
            trigger.interactAction = "VikingInteract3RDP";
            trigger.onPlayerEnter = new UnityEngine.Events.UnityEvent();
            trigger.onPlayerExit = new UnityEngine.Events.UnityEvent();
            trigger.onPlayerInteract = new UnityEngine.Events.UnityEvent();
            return trigger;
        }

        /// <summary>
        /// A loot site of a deployable on the map, armed at once with its item (one), which the hero's interact puts in its
        /// match inventory, where the deployer takes it.
        /// </summary>
        private static void _LootSite(SceneContent scene, string item, Vector3 at)
        {
            GameObject site = scene.Add(item + "LootSite", typeof(DeployableLootSite));
            site.transform.position = at;
            var loot = site.GetComponent<DeployableLootSite>();
            loot.itemDeployableInfo = GameData.Asset<ItemDeployableInfo>(item);
            loot.quantity = 1;
            loot.sprites = new SpriteRenderer[0];
            loot.interactionTrigger = _Zone(site);
            loot.trigger = loot.interactionTrigger.gameObject;
            UnityEventTools.AddPersistentListener(loot.interactionTrigger.onPlayerInteract, loot.Consume);
        }

        /// <summary>
        /// The hero's deployer (the mode's deployer prefab; its parameters, the deployables and their actors, in
        /// data/mode_survival.json, its input actions in data/components_survival.json): the item with the parent its
        /// placement preview is put under, its effect, which spawns the deployed actor, each deployable's actor, and the
        /// preview the deployables load while placed (in their bundle).
        /// </summary>
        private static GameObject[] _Deployer()
        {
            GameObject prefab = SceneContent.Prefab("SurvivalDeployer", typeof(DeployerItem));
            var deployer = prefab.GetComponent<DeployerItem>();
            deployer.parameters = new Assets.DataAssetReference { name = "DeployerParameters_Survival" };
            deployer.itemEffect = new Assets.PrefabAssetReference { name = "SurvivalDeployerEffect" };
            deployer.previewParent = SceneContent.Child(prefab, "Preview").transform;
            var prefabs = new List<GameObject> { prefab, SceneContent.Prefab("SurvivalDeployerEffect", typeof(DeployerItemEffect)) };
            foreach (var asset in GameData.Asset<DeployerItemParameters>("DeployerParameters_Survival").deployableAssets)
            {
                prefabs.Add(SceneContent.Prefab(asset.actor.name, typeof(Actor)));
                // Art is blank: the deployable's icon (the HUD shows the selected one's) is a blank sprite of its item's name.
                if (asset.deployableItem.icon != null) continue;
                asset.deployableItem.icon = Screens.BlankSprite();
                asset.deployableItem.icon.name = asset.deployableItem.name;
            }
            Bundles.Add("modes/survival_deployables", SceneContent.Prefab("DeployablePreview"));
            return prefabs.ToArray();
        }

        /// <summary>
        /// The monster the table names (data/mode_survival.json): a melee minion walking on its agent, its damage
        /// receiver and attack target, its attack controller with one melee attack (a damage trigger 1.5 m ahead), its
        /// AI (AIAgents.Monster), what its death sets off (the protagonist's monster killed event, its loot); and its
        /// geometry, whose attack clip sends the hit.
        /// </summary>
        private static GameObject[] _Minion()
        {
            GameObject prefab = SceneContent.Prefab("MeleeMinion", typeof(Minion), typeof(NavMeshAgent), typeof(ActorModifierStack),
                typeof(ActorAttackTarget), typeof(MinionAttackController), typeof(ActorStateInitiator), typeof(ActorDeathEventAction),
                typeof(MinionLootEvent), typeof(ItemPickupDispatcher));
            // Dead, it counts for the protagonist and drops its loot (data/components_survival.json: the match's shards).
            var death = prefab.GetComponent<ActorStateInitiator>();
            death.state = Actor.States.Dead;
            death.actions = new Gameplay.Action[] { prefab.GetComponent<ActorDeathEventAction>() };
            prefab.GetComponent<MinionLootEvent>().dispatcher = GameData.Read(prefab.GetComponent<ItemPickupDispatcher>());
            Bundles.Add("modes/survival_pickups", _Pickup("ShardsPickup"));
            var minion = prefab.GetComponent<Minion>();
            minion.geometry = new Assets.PrefabAssetReference { name = "MeleeMinionGeometry" };
            minion.parameters = new Assets.DataAssetReference { name = "MinionParameters_Melee" };
            SceneContent.Child(prefab, "Body", typeof(CapsuleCollider), typeof(DamageReceiver));
            GameObject attack = SceneContent.Child(prefab, "MeleeAttack", typeof(MinionMeleeAttackBehaviour));
            var melee = attack.GetComponent<MinionMeleeAttackBehaviour>();
            melee.parameters = new Assets.DataAssetReference { name = "MinionAttack_Melee" };
            melee.geometryAttackSlot = "";
            melee.attackDmgTrigger = Avatars.Trigger(attack, "Hit", 1.5f);
            melee.attackDmgTrigger.transform.localPosition = new Vector3(0f, 0f, 1.5f);
            melee.attackCollider = melee.attackDmgTrigger.GetComponent<SphereCollider>();
            prefab.GetComponent<MinionAttackController>().behaviours = new MinionAttackBehaviour[] { melee };
            AIAgents.Monster(minion);

            GameObject geometry = SceneContent.Prefab("MeleeMinionGeometry", typeof(MinionGeometry));
            var geo = geometry.GetComponent<MinionGeometry>();
            GameObject model = SceneContent.Child(geometry, "Model", typeof(Animator), typeof(AnimatorEventReceiver));
            geo.minionGeometry = model;
            geo.minionAnimator = model.GetComponent<Animator>();
            geo.multiAttack = geo.triggerAttack = true;
            var animations = MediaAssets.AnimatorController("MeleeMinionAnimations");
            MediaAssets.AddTriggerClip(animations, "Attack", MediaAssets.AnimationClip("Attack", 0.8f, (0.4f, "AnimatorEvent", "Hit")));
            geo.minionAnimator.runtimeAnimatorController = animations;
            return new[] { prefab, geometry };
        }

        /// <summary>
        /// An item's pickup (the item names it, data/items.json), tagged for the hero's match inventory, whose range
        /// collects it: its collider on a kinematic body.
        /// </summary>
        private static GameObject _Pickup(string name)
        {
            GameObject prefab = SceneContent.Prefab(name, typeof(SphereCollider), typeof(Rigidbody), typeof(ItemPickup));
            prefab.tag = ItemPickup.c_Tag;
            prefab.GetComponent<Rigidbody>().isKinematic = true;
            return prefab;
        }

        private static TransformsCollection.TaggedTransform _Tagged(GameObject parent, string key)
            => new TransformsCollection.TaggedTransform { key = key, transform = SceneContent.Child(parent, key).transform };

        /// <summary>
        /// The match's menu manager (the match assets' HUD manager): the loading screen, the survival HUD, the survival
        /// lobby, the survival report, the pause menu with its help and the tips panel.
        /// </summary>
        private static GameObject _MenuManager()
        {
            GameObject prefab = SceneContent.Prefab("SurvivalMenuManager", typeof(SurvivalMenuManager));
            var manager = prefab.GetComponent<SurvivalMenuManager>();
            manager.menus.Add(Modes.LoadingScreen());
            manager.menus.Add(Hud.Survival());
            manager.menus.Add(_LobbyMenu());
            manager.menus.Add(_ReportMenu());
            manager.menus.Add(PauseMenus.Match(lobby: false, campaignReset: true, resetHints: true));
            manager.menus.Add(PauseMenus.Help());
            manager.menus.AddRange(PauseMenus.Settings());
            manager.menus.Add(Screens.Menu<TipsPanel>());
            manager.menus.Add(_TotemMenu());
            return prefab;
        }

        /// <summary>
        /// The totems' menu: its title; the toll's, the level-up's and the increase's panels (the last holding the heal's
        /// and the fire's parts), each with its texts and its confirm button; the arrows that change the amount bought.
        /// Its buttons answer the system player's submit, left and right (UIButton) as well as the mouse.
        /// </summary>
        private static TotemInteractionMenu _TotemMenu()
        {
            var menu = Screens.Menu<TotemInteractionMenu>(out GameObject prefab);
            menu.tollParent = SceneContent.Child(prefab, nameof(menu.tollParent));
            menu.levelUpParent = SceneContent.Child(prefab, nameof(menu.levelUpParent));
            menu.increaseParent = SceneContent.Child(prefab, nameof(menu.increaseParent));
            foreach (string part in new[] { "healShrineParent", "healShrineCurrent", "healShrineIcon", "fireShrineParent", "fireShrineCurrent", "fireShrineIcon" })
                Screens.Set(menu, part, SceneContent.Child(menu.increaseParent, part));
            var texts = new (GameObject parent, string[] fields)[]
            {
                (menu.tollParent, new[] { "tollMessageText", "tollButtonCostText", "tollCurrencyAmmount" }),
                (menu.levelUpParent, new[] { "currentLevelText", "levelUpDescriptionText", "levelUpNextText", "levelUpButtonCostText" }),
                (menu.increaseParent, new[] { "increaseButtonCostText" }),
                (menu.healShrineCurrent, new[] { "currentHpText" }), (menu.healShrineParent, new[] { "buyHealText", "remainingHealText", "remainingHealUnitsText" }),
                (menu.fireShrineCurrent, new[] { "currentFireText" }), (menu.fireShrineParent, new[] { "buyFireText", "remainingFireText", "remainingFireUnitsText" }),
            };
            foreach (var (parent, fields) in texts)
                foreach (string field in fields) Screens.Set(menu, field, Screens.Text(parent, field));
            menu.interactables = new Selectable[]
            {
                Screens.Button(menu.tollParent, "Confirm", menu.OnConfirm),
                Screens.Button(menu.levelUpParent, "Confirm", menu.OnConfirm),
                Screens.Button(menu.increaseParent, "Confirm", menu.OnConfirm),
            };
            foreach (Selectable confirm in menu.interactables) Screens.SystemPress((Button)confirm, "UIGlobalSubmit");
            menu.levelUpButton = menu.interactables[1].gameObject;
            menu.leftArrowObject = Screens.SystemPress(Screens.Button(prefab, "Left", menu.OnSelectLeft), "UIGlobalLeft").gameObject;
            menu.rightArrowObject = Screens.SystemPress(Screens.Button(prefab, "Right", menu.OnSelectRight), "UIGlobalRight").gameObject;
            return Screens.Fill(menu);
        }

        /// <summary>
        /// The survival lobby: the lobby's canvas scaler, the UI and lobby cameras, the panel its hero panel is placed
        /// under, the reset hints button, and the hero slot (its geometry roots, colour cluster and effects, as a lobby's
        /// hero slot, and the lobby's hero panel prefab it is given).
        /// </summary>
        private static SurvivalLobbyMenu _LobbyMenu()
        {
            var menu = Screens.Menu<SurvivalLobbyMenu>(out GameObject prefab);
            menu.cvScaler = LobbyScreens.Scaler(prefab);
            menu.resetHintsButton = Screens.Button(prefab, "ResetHintsButton").gameObject;
            menu.lobbySlot = SceneContent.Child(prefab, "HeroSlot", typeof(SurvivalHeroLobbySlot)).GetComponent<SurvivalHeroLobbySlot>();
            menu.lobbySlot.extraItems = new Progression.CustomizationConfig();
            menu.lobbySlot.navigablePanelPrefab = LobbyScreens.Panel<UIHeroNavigablePanel>();
            Screens.Fill(menu.lobbySlot);
            return Screens.Fill(menu);
        }

        /// <summary>
        /// The survival report: the win and loss panels and title, the stats feed and the items feed with their entry
        /// prefabs (inactive children the menu copies), the protagonist's name text and the display its model is shown
        /// in.
        /// </summary>
        private static SurvivalReportMenu _ReportMenu()
        {
            var menu = Screens.Menu<SurvivalReportMenu>(out GameObject prefab);
            menu.panelWin = SceneContent.Child(prefab, "PanelWin");
            menu.panelLoss = SceneContent.Child(prefab, "PanelLoss");
            menu.menuTitle = Screens.Text(prefab, "Title");
            menu.avatarText = Screens.Text(prefab, "AvatarName");
            menu.feedParent = (RectTransform)SceneContent.Child(prefab, "Feed").transform;
            menu.reportEntryPrefab = _FeedEntry(menu.feedParent.gameObject);
            menu.feedItemsParent = (RectTransform)SceneContent.Child(prefab, "FeedItems").transform;
            menu.reportEntryItemsPrefab = _FeedEntry(menu.feedItemsParent.gameObject);
            menu.levelUpIcons = Hud.LevelUpIcons(prefab);
            menu.displayPrefab = Screens.Fill(SceneContent.Prefab("SurvivalReportDisplay", typeof(GeometryDisplay)).GetComponent<GeometryDisplay>()).gameObject;
            menu.modelRootPos = SceneContent.Child(prefab, "ModelRoot").transform;
            return menu;
        }

        /// <summary>A report line: its name, value and number texts, its icon, its animator; it stays shown.</summary>
        private static KillFeedEntry _FeedEntry(GameObject parent)
        {
            GameObject go = SceneContent.Child(parent, "Entry", typeof(CanvasGroup), typeof(KillFeedEntry));
            var entry = go.GetComponent<KillFeedEntry>();
            entry.playerName = Screens.Text(go, "Name");
            entry.killerName = Screens.Text(go, "Value");
            entry.extraNumber = Screens.Text(go, "Number");
            entry.killSprite = SceneContent.Child(go, "Icon", typeof(Image)).GetComponent<Image>();
            entry.animator = SceneContent.Child(go, "Animator", typeof(TweenAnimator)).GetComponent<TweenAnimator>();
            entry.cvsGroup = go.GetComponent<CanvasGroup>();
            entry.fadeOutCurve = AnimationCurve.Constant(0f, 1f, 1f);
            entry.selfDestruct = false;
            return entry;
        }
    }
}
