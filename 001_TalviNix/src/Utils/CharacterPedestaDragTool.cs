/*
 * Turns pointer drags on a UI element, or a Rewired system-player axis, into a smoothed 2D speed
 * that goes to the IPointerDragUser found on pointerUser every frame. Pointer down and up toggle
 * the drag flag, and OnDrag stores the scaled pointer delta for one frame. Update then eases the
 * output toward that delta with SmoothDamp and clears it.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using Rewired;

namespace TalviNix.Utils
{
    public class CharacterPedestaDragTool : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IDragHandler
    {
        [Header("Properties")]
        public float dragMultiplier = 0.75f;

        [Space()]
        public string axisHorizontalName = "UIGlobalHorizontalAlt";
        public string axisVerticalName = "";
        public float axisMultiplier = 15.0f;

        [Space()]
        public float speedDecayTime = 0.1f;

        [Header("References")]
        public GameObject pointerUser;

        bool _drag, _dragInput;

        IPointerDragUser _dragUser;
        Vector2 _dragInputSpeed;

        Vector2 _dragOutSpeed;

        float _axisInputX, _axisInputY;

        public bool Dragging
        {
            get
            {
                return _drag && _dragUser != null;
            }
        }
        void Awake()
        {
            _dragUser = pointerUser.GetComponent<IPointerDragUser>();
        }
        private void Update()
        {
            // An empty axis name skips that axis, so with the default empty vertical name the Y
            // input stays zero.
            if (!string.IsNullOrEmpty(axisHorizontalName))
            {
                _axisInputX = ReInput.players.GetSystemPlayer().GetAxis(axisHorizontalName) * axisMultiplier;
            }

            if (!string.IsNullOrEmpty(axisVerticalName))
            {
                _axisInputY = ReInput.players.GetSystemPlayer().GetAxis(axisVerticalName) * axisMultiplier;
            }

            // Axis input only fills in when this frame's drag is near zero. For example, a
            // 10-pixel delta gives 7.5, whose squared length of 56.25 is over 0.1, so the stick is
            // ignored.
            if (_dragInputSpeed.sqrMagnitude < 0.1f)
            {
                _dragInputSpeed.x = _axisInputX;
                _dragInputSpeed.y = _axisInputY;
            }


            // Unscaled delta time keeps the smoothing running while the time scale is zero, and
            // the output speed is capped at 200.
            _dragOutSpeed = Vector2.SmoothDamp(_dragOutSpeed, _dragInputSpeed, ref _refVel, speedDecayTime, 200.0f, Time.unscaledDeltaTime);

            _dragUser.SetDragInput(_dragOutSpeed);
            // Cleared each frame so a drag delta counts once; without this the last delta would
            // keep pushing after the pointer stops.
            _dragInputSpeed = Vector2.zero;
        }

        private Vector2 _refVel;
        public void OnPointerDown(PointerEventData eventData)
        {
            _drag = true;

        }
        public void OnPointerUp(PointerEventData eventData)
        {
            _drag = false;
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (Dragging)
            {
                _dragInputSpeed = eventData.delta * dragMultiplier;
            }
        }
    }
}
