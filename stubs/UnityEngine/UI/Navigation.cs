// Stand-in for Unity's UnityEngine.UI.Navigation: along which axes a selectable passes focus on a move (found by position).
using System;

namespace UnityEngine.UI
{
    [Serializable]
    public struct Navigation
    {
        [Flags]
        public enum Mode
        {
            None = 0,
            Horizontal = 1,
            Vertical = 2,
            Automatic = 3
        }

        [SerializeField] private Mode _mode;

        public Mode mode { get => _mode; set => _mode = value; }
    }
}
