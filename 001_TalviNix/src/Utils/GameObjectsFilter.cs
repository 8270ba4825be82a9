using System.Collections.Generic;
using UnityEngine;

namespace TalviNix.Utils
{
    /// <summary>
    /// Shows one set of objects and hides another when applied. With highlight set, the HudHighlight
    /// on the same object is applied to each shown object.
    /// </summary>
    public class GameObjectsFilter : MonoBehaviour
    {
        public GameObject[] enabledObjects;
        public GameObject[] disabledObjects;
        public bool highlight;

        protected List<GameObject> _enabledObjects = new List<GameObject>();
        protected List<GameObject> _disabledObjects = new List<GameObject>();

        public void Apply()
        {
            _PrepareObjectLists();

            HudHighlight hudHighlight = highlight ? GetComponent<HudHighlight>() : null;
            for (int i = 0; i < _enabledObjects.Count; i++)
            {
                if (_enabledObjects[i] == null)
                {
                    continue;
                }

                _enabledObjects[i].SetActive(true);
                if (hudHighlight != null)
                {
                    hudHighlight.Apply(_enabledObjects[i]);
                }
            }

            for (int i = 0; i < _disabledObjects.Count; i++)
            {
                if (_disabledObjects[i] != null)
                {
                    _disabledObjects[i].SetActive(false);
                }
            }
        }

        /// <summary>
        /// Fills the lists from the inspector arrays; subclasses add or replace entries.
        /// </summary>
        protected virtual void _PrepareObjectLists()
        {
            _enabledObjects.Clear();
            _disabledObjects.Clear();
            if (enabledObjects != null)
            {
                _enabledObjects.AddRange(enabledObjects);
            }
            if (disabledObjects != null)
            {
                _disabledObjects.AddRange(disabledObjects);
            }
        }
    }
}
