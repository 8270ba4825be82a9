using System;
using UnityEngine;

namespace TalviNix
{
    /// <summary>
    /// Reports, each time an object with targetTag changes cell on the SceneGrid, how many cells
    /// away from this object it now is.
    /// </summary>
    public class SceneGridEvent : MonoBehaviour
    {
        public string targetTag;

        public event Action<GameObject, int> OnLocalizeDistance;

        private void Start()
        {
            if (SceneGrid.Instance && !string.IsNullOrEmpty(targetTag))
            {
                SceneGrid.Instance.RegisterLocalizeCallback(targetTag, _OnLocalize);
            }
        }

        private void OnDestroy()
        {
            if (SceneGrid.Instance && !string.IsNullOrEmpty(targetTag))
            {
                SceneGrid.Instance.UnregisterLocalizeCallback(targetTag, _OnLocalize);
            }
        }

        private void _OnLocalize(GameObject obj, Cell cell)
        {
            int distance = SceneGrid.Instance.GetCell(transform.position).Distance(cell);
            OnLocalizeDistance?.Invoke(obj, distance);
        }
    }
}
