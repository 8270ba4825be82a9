/*
 * Holds the Unity UI references and the element and category ids of one selectable item view, with
 * no behaviour of its own.
 */
using UnityEngine;
using UnityEngine.UI;


namespace TalviNix.Progression
{
    public class SelectableElementHelper : MonoBehaviour
    {
        [Header("References")]
        public Button button;
        public Image borderImage;
        public Image image;
        public Image bkImage;
        public GameObject newItemFlag;
        public GameObject applied;
        public GameObject selected;
        public int ElementId { get; set; }
        public int CategoryId { get; set; }
    }
}
