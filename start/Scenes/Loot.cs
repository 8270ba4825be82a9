using TalviNix.Gameplay;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TalviNix.Start
{
    /// <summary>
    /// The loot cutscene the PlayFab object's loot helper plays at the menu for the remote loot it has given (served as
    /// its bundle, which the helper's cutscene asset names in data/components_services.json): the three chests (each an
    /// animator with its animation event receiver), the item slot, its texts, the scroll of items and its buttons, the
    /// camera, the music and the lerp actions that move the circle.
    /// </summary>
    public static class Loot
    {
        public static void Register()
        {
            Bundles.Add("ui/lootcutscene", Modes.PlatformAsset(_Cutscene()));
        }

        private static GameObject _Cutscene()
        {
            GameObject prefab = SceneContent.Prefab("LootCutscene", typeof(LootCutscene));
            var cutscene = prefab.GetComponent<LootCutscene>();
            cutscene.defaultChest = _Chest(prefab, "DefaultChest");
            cutscene.pumpkinChest = _Chest(prefab, "PumpkinChest");
            cutscene.tournamentChest = _Chest(prefab, "TournamentChest");
            cutscene.itemSlot = SceneContent.Child(prefab, "ItemSlot").transform;
            cutscene.itemTitle = SceneContent.Child(prefab, "ItemTitle", typeof(TextMeshProUGUI), typeof(LocalizedText)).GetComponent<LocalizedText>();
            cutscene.itemDescription = SceneContent.Child(prefab, "ItemDescription", typeof(TextMeshProUGUI), typeof(LocalizedText)).GetComponent<LocalizedText>();
            cutscene.buttonText = SceneContent.Child(prefab, "ButtonText", typeof(TextMeshProUGUI), typeof(LocalizedText)).GetComponent<LocalizedText>();
            cutscene.itemsCountText = SceneContent.Child(prefab, "ItemsCount", typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
            cutscene.matchResultText = SceneContent.Child(prefab, "MatchResult", typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
            cutscene.scrollRoot = SceneContent.Child(prefab, "Scroll");
            cutscene.itemScrollImage = SceneContent.Child(cutscene.scrollRoot, "ScrollImage", typeof(Image)).GetComponent<Image>();
            cutscene.btnLeft = SceneContent.Child(prefab, "Left");
            cutscene.btnRight = SceneContent.Child(prefab, "Right");
            cutscene.cam = SceneContent.Child(prefab, "Camera", typeof(Camera)).GetComponent<Camera>();
            cutscene.musicSource = SceneContent.Child(prefab, "Music", typeof(AudioSource)).GetComponent<AudioSource>();
            cutscene.circleRect = SceneContent.Child(prefab, "Circle").GetComponent<RectTransform>();
            cutscene.upLerpAction = _Lerp(prefab, "CircleUp", cutscene.circleRect.gameObject);
            cutscene.downLerpAction = _Lerp(prefab, "CircleDown", cutscene.circleRect.gameObject);
            return prefab;
        }

        private static Animator _Chest(GameObject parent, string name)
            => SceneContent.Child(parent, name, typeof(Animator), typeof(AnimatorEventReceiver)).GetComponent<Animator>();

        private static TransformLerpAction _Lerp(GameObject parent, string name, GameObject target)
        {
            var lerp = SceneContent.Child(parent, name, typeof(TransformLerpAction)).GetComponent<TransformLerpAction>();
            lerp.target = target;
            lerp.end = SceneContent.Child(parent, name + "End").transform;
            return lerp;
        }
    }
}
