/*
 * Holds the UI elements of one lineup row. Setting Owned keeps the locked bracket shown only while
 * the item is not owned. The row still works if no bracket is assigned.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TalviNix.UI
{
    /// <summary>
    /// Used to reference lineup line elements..
    /// </summary>
    public class LineupReference : MonoBehaviour
    {
        public int id;
        public Image image;
        public Image lockedBracket;
        public TMP_Text nameText;
        public Button button;

        private bool _owned;

        public bool Owned
        {
            get => _owned;
            set
            {
                _owned = value;
                if (lockedBracket != null)
                {
                    lockedBracket.enabled = !value;
                }
            }
        }
    }
}
