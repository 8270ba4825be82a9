using TalviNix.Gameplay;
using TalviNix.UI;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Hosting;
using UnityEngine.UI;

namespace TalviNix.Start
{
    /// <summary>
    /// The loot cutscene, where the game plays it: the survival match's loot cinematic (ExplorationMode plays it when the
    /// match ends with loot), with the LootMenu it shows, made by the match's menu manager (the menu's loot cutscene, Loot, is
    /// built the same). The chest's entry animation
    /// makes the chest's button ready ("BtnReady"); its button (@OpenChest) opens the chest, whose opening ("Hide")
    /// readies the button again; the next press claims the loot and the cutscene ends. Data: campaign.json (the
    /// fade out) and components_campaign.json.
    /// </summary>
    public static class MatchLoot
    {
        public static void Register()
        {
            var assets = GameData.Asset<SurvivalMatchAssets>("MatchAssets_" + Survival.Name);
            assets.lootCinematic = Modes.PlatformAsset(Cinematic("LootCinematic"));
            assets.hudManager.GetComponent<MenuManager>().menus.Add(LootMenu());
        }

        /// <summary>The screen the cutscene shows while it plays, for a menu manager's list.</summary>
        public static Menu LootMenu()
        {
            // The game declares LootMenu internal (the game's scripts are one assembly): its prefab is made by the type's name.
            System.Type lootMenu = typeof(LootCutscene).Assembly.GetType("TalviNix.LootMenu");
            return (Menu)SceneContent.Prefab("LootMenu", typeof(Canvas), lootMenu).GetComponent(lootMenu);
        }

        /// <summary>The loot cutscene's prefab, with its chests, button and texts (the menu's loot cutscene is one too).</summary>
        public static GameObject Cinematic(string name)
        {
            GameObject prefab = SceneContent.Prefab(name, typeof(LootCutscene));
            var cutscene = prefab.GetComponent<LootCutscene>();
            cutscene.cam = SceneContent.Child(prefab, "Camera", typeof(Camera)).GetComponent<Camera>();
            cutscene.musicSource = SceneContent.Child(prefab, "Music", typeof(AudioSource)).GetComponent<AudioSource>();
            cutscene.itemSlot = SceneContent.Child(prefab, "ItemSlot").transform;

            RuntimeAnimatorController chest = MediaAssets.AnimatorController("ChestAnimations");
            AnimationClip appear = MediaAssets.AnimationClip("ChestAppear", 1f, (1f, "AnimatorEvent", "BtnReady"));
            AnimationClip open = MediaAssets.AnimationClip("ChestOpen", 2f, (2f, "AnimatorEvent", "Hide"));
            MediaAssets.SetClips(chest, appear, open);
            MediaAssets.SetEntryClip(chest, appear);
            MediaAssets.AddTriggerClip(chest, "Open", open);
            cutscene.defaultChest = _Chest(prefab, "DefaultChest", chest);
            cutscene.pumpkinChest = _Chest(prefab, "PumpkinChest", chest);
            cutscene.tournamentChest = _Chest(prefab, "TournamentChest", chest);

            GameObject canvas = SceneContent.Child(prefab, "Canvas", typeof(Canvas));
            GameObject button = SceneContent.Child(canvas, "OpenChest", typeof(Image), typeof(Button));
            UnityEventTools.AddPersistentListener(button.GetComponent<Button>().onClick, cutscene.ButtonAction);
            cutscene.buttonText = _LocalizedText(button, "Text");
            cutscene.itemTitle = _LocalizedText(canvas, "ItemTitle");
            cutscene.itemDescription = _LocalizedText(canvas, "ItemDescription");
            cutscene.itemsCountText = SceneContent.Child(canvas, "ItemsCount", typeof(TextMeshProUGUI)).GetComponent<TMP_Text>();
            cutscene.matchResultText = SceneContent.Child(canvas, "MatchResult", typeof(TextMeshProUGUI)).GetComponent<TMP_Text>();
            cutscene.scrollRoot = SceneContent.Child(canvas, "ItemsScroll");
            cutscene.itemScrollImage = SceneContent.Child(cutscene.scrollRoot, "ItemMark", typeof(Image)).GetComponent<Image>();
            cutscene.btnLeft = SceneContent.Child(canvas, "PreviousItem", typeof(Image), typeof(Button));
            UnityEventTools.AddPersistentListener(cutscene.btnLeft.GetComponent<Button>().onClick, cutscene.ShowPrevItem);
            cutscene.btnRight = SceneContent.Child(canvas, "NextItem", typeof(Image), typeof(Button));
            UnityEventTools.AddPersistentListener(cutscene.btnRight.GetComponent<Button>().onClick, cutscene.ShowNextItem);

            // The circle moves down to its lower mark when the chest opens, and up to its upper mark on claiming.
            cutscene.circleRect = (RectTransform)SceneContent.Child(canvas, "Circle").transform;
            Transform upper = SceneContent.Child(canvas, "CircleUp").transform;
            Transform lower = SceneContent.Child(canvas, "CircleDown").transform;
            cutscene.upLerpAction = _Lerp(prefab, "CircleUpLerp", cutscene.circleRect.gameObject, upper);
            cutscene.downLerpAction = _Lerp(prefab, "CircleDownLerp", cutscene.circleRect.gameObject, lower);
            return prefab;
        }

        private static Animator _Chest(GameObject parent, string name, RuntimeAnimatorController controller)
        {
            var animator = SceneContent.Child(parent, name, typeof(Animator), typeof(AnimatorEventReceiver)).GetComponent<Animator>();
            animator.runtimeAnimatorController = controller;
            return animator;
        }

        private static LocalizedText _LocalizedText(GameObject parent, string name)
            => SceneContent.Child(parent, name, typeof(TextMeshProUGUI), typeof(LocalizedText)).GetComponent<LocalizedText>();

        private static TransformLerpAction _Lerp(GameObject parent, string name, GameObject target, Transform end)
        {
            var lerp = SceneContent.Child(parent, name, typeof(TransformLerpAction)).GetComponent<TransformLerpAction>();
            lerp.target = target;
            lerp.end = end;
            return lerp;
        }
    }
}
