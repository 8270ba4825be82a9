/*
 * Highlights a HUD target by placing a scaled widget on a canvas over it and moving the widget
 * with the target each frame. Apply records the target and spawns the widget. If no canvas is set,
 * the tutorial panel's canvas is used instead. The widget is destroyed after time seconds, and
 * Update stops moving it once it is gone.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TalviNix
{
    public class TutorialHudHighlight : HudHighlight
    {
        public Canvas canvas;
        public GameObject highlightWidget;
        public float scale = 20;
        public float time = 5;

        protected GameObject _target;

        protected Transform _widgetTransform;

        public override void Apply(GameObject target)
        {
            base.Apply(target);

            _target = target;

            _ShowHighlightWidget();
        }

        void _ShowHighlightWidget()
        {
            if (canvas == null && UI.Menu<TutorialPanel>.Instance != null)
            {
                canvas = UI.Menu<TutorialPanel>.Instance.Canvas;
            }

            // With no canvas available, no widget is spawned.
            if (canvas == null)
                return;
            
            // Each Apply spawns a new widget; _widgetTransform tracks only the latest.
            GameObject obj = Object.Instantiate(highlightWidget);
            obj.transform.SetParent(canvas.transform, false);
            obj.transform.localScale = Vector3.one * scale;

            _widgetTransform = obj.transform;
            _SetWidgetPosition();

            Destroy(obj, time);
        }

        void Update()
        {
            if(_target && _widgetTransform)
                _SetWidgetPosition();
        }

        void _SetWidgetPosition()
        {
            RectTransform canvasRect = canvas.transform as RectTransform;

            _widgetTransform.localPosition = canvas.WorldToCanvasPosition(canvasRect, canvas.worldCamera, _target.transform.position);

            // The widget is turned 180° when it sits below the canvas origin.
            if(_widgetTransform.localPosition.y < 0)
                _widgetTransform.localRotation = Quaternion.Euler(0, 0, 180);
            else
                _widgetTransform.localRotation = Quaternion.identity;
        }
    }
}
