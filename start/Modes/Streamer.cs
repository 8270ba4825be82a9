using UnityEngine;
using UnityEngine.UI;

namespace TalviNix.Start
{
    /// <summary>
    /// Streamer mode in a match: the TwitchManager on the match's managers package, with the host panel it places in
    /// the HUD's "Streamer" container (Hud.cs) (its gadget launch button and the container of the gadget's widget), and its
    /// gadgets' prefabs (data/services.json: the gadget parameters; data/components_services.json: their fields).
    /// </summary>
    public static class Streamer
    {
        /// <summary>Gives the manager its host panel and its gadgets their prefabs.</summary>
        public static void Setup(TwitchManager manager)
        {
            manager.hostPanelPrefab = _HostPanel();
            GameData.Asset<StreamerGadgetParameters>("StreamerGadget_Rain").prefab = _RainGadget();
        }

        /// <summary>The host's panel: the button that launches the selected gadget and the gadget widget's container.</summary>
        private static GameObject _HostPanel()
        {
            GameObject prefab = SceneContent.Prefab("StreamerHostPanel", typeof(RectTransform), typeof(StreamerHostPanel));
            var panel = prefab.GetComponent<StreamerHostPanel>();
            Screens.Button(prefab, "LaunchGadget", panel.LaunchGadget);
            panel.widgetContainer = SceneContent.Child(prefab, "Widgets").GetComponent<RectTransform>();
            return prefab;
        }

        /// <summary>
        /// The rain gadget: its widget (the command viewers type) and the pool of its drops, each a projectile that
        /// moves in a straight line and damages what its trigger touches.
        /// </summary>
        private static GameObject _RainGadget()
        {
            GameObject drop = SceneContent.Prefab("RainDrop", typeof(Rigidbody), typeof(SphereCollider), typeof(DamageTrigger),
                typeof(RectiliniarMotion), typeof(Projectile));
            drop.GetComponent<SphereCollider>().isTrigger = true;
            drop.GetComponent<SphereCollider>().radius = 1f;
            drop.GetComponent<DamageTrigger>().layerMask = ~0;

            GameObject widget = SceneContent.Prefab("RainWidget", typeof(RectTransform), typeof(StreamerWidget));
            widget.GetComponent<StreamerWidget>().gadgetInfo = SceneContent.Child(widget, "Info", typeof(Text)).GetComponent<Text>();

            GameObject prefab = SceneContent.Prefab("StreamerGadget_Rain", typeof(ObjectPool), typeof(StreamerGadget_Rain));
            prefab.GetComponent<ObjectPool>().poolObject = drop;
            var gadget = prefab.GetComponent<StreamerGadget_Rain>();
            gadget.projectilePool = prefab.GetComponent<ObjectPool>();
            gadget.widgetPrefab = widget;
            return prefab;
        }
    }
}
