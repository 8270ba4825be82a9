// Stand-in for Unity's UnityEngine.UI.Selectable: interactable flag, selection through EventSystem.current, move navigation.
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.Hosting;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class Selectable : UIBehaviour,
        IMoveHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
    {
        private static readonly List<Selectable> _enabled = new List<Selectable>();

        [SerializeField] private Navigation _navigation = new Navigation { mode = Navigation.Mode.Automatic };
        [SerializeField] private bool _interactable = true;

        static Selectable()
        {
            Host.Booted += () => _enabled.Clear();
        }

        protected Selectable() { }

        public Navigation navigation { get => _navigation; set => _navigation = value; }

        public bool interactable { get => _interactable; set => _interactable = value; }

        /// <summary>Interactable, and no enabled CanvasGroup on it or above it forbids interaction.</summary>
        public virtual bool IsInteractable()
        {
            if (!_interactable) return false;
            // Every ancestor's groups are checked; Unity stops climbing at a group set to ignore
            // parent groups, so a parent group can block a child here that Unity leaves
            // interactable.
            for (Transform t = transform; t != null; t = t.parent)
            {
                foreach (CanvasGroup g in t.GetComponents<CanvasGroup>())
                    if (g.enabled && !g.interactable) return false;
            }
            return true;
        }

        /// <summary>Makes this object EventSystem.current's selection (OnDeselect to the old one, OnSelect here).</summary>
        public virtual void Select()
        {
            EventSystem es = EventSystem.current;
            if (es == null || es.alreadySelecting) return;
            es.SetSelectedGameObject(gameObject);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            _enabled.Add(this);
        }

        protected override void OnDisable()
        {
            _enabled.Remove(this);
            base.OnDisable();
        }

        public virtual void OnSelect(BaseEventData eventData) { }
        public virtual void OnDeselect(BaseEventData eventData) { }

        /// <summary>Ends the hover look (none is drawn here).</summary>
        public virtual void OnPointerExit(PointerEventData eventData) { }

        /// <summary>Passes the selection to the selectable the move points at, if there is one.</summary>
        public virtual void OnMove(AxisEventData eventData)
        {
            Vector3 dir;
            switch (eventData.moveDir)
            {
                case MoveDirection.Left: dir = Vector3.left; break;
                case MoveDirection.Right: dir = Vector3.right; break;
                case MoveDirection.Up: dir = Vector3.up; break;
                case MoveDirection.Down: dir = Vector3.down; break;
                default: return;
            }
            Navigation.Mode axis = dir.x != 0f ? Navigation.Mode.Horizontal : Navigation.Mode.Vertical;
            // Only the Horizontal and Vertical bits count, so Explicit mode never moves the
            // selection here, while Unity moves to the explicit target that was set.
            if ((_navigation.mode & axis) == 0) return;
            Selectable next = FindSelectable(transform.rotation * dir);
            EventSystem es = EventSystem.current;
            if (next != null && es != null && !es.alreadySelecting) es.SetSelectedGameObject(next.gameObject, eventData);
        }

        /// <summary>The nearest interactable, navigable selectable whose position lies in that world direction
        /// (nearer and more in line scores higher).</summary>
        private Selectable FindSelectable(Vector3 dir)
        {
            dir = dir.normalized;
            Vector3 from = transform.position;
            Selectable best = null;
            float bestScore = 0f;
            foreach (Selectable s in _enabled)
            {
                if (s == this || s == null || !s.IsActive() || !s.IsInteractable() || s._navigation.mode == Navigation.Mode.None) continue;
                // Measured between object positions; Unity measures from the edge of this object's
                // rect to each candidate's rect centre, which can rank close neighbours
                // differently.
                Vector3 v = s.transform.position - from;
                float dot = Vector3.Dot(dir, v);
                if (dot <= 0f) continue;
                float score = dot / v.sqrMagnitude;
                if (score > bestScore)
                {
                    bestScore = score;
                    best = s;
                }
            }
            return best;
        }
    }
}
