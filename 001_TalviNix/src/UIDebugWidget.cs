/*
 * Deactivates its own GameObject on Awake, so the widget starts hidden.
 */
using UnityEngine;
using TMPro;

namespace TalviNix
{
    public class UIDebugWidget : MonoBehaviour
    {
        public void Awake()
        {
            gameObject.SetActive(false);
        }
    }
}
