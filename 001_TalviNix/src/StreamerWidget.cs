/*
 * Text display for a running gadget. SetInfo writes the same string to gadgetInfo and to every
 * Text under it.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TalviNix
{
    public class StreamerWidget : MonoBehaviour
    {
        public Text gadgetInfo;

        public void SetInfo(string text)
        {
            if (gadgetInfo)
            {
                gadgetInfo.text = text;
                // GetComponentsInChildren also returns gadgetInfo itself, so that text is set
                // twice.
                var childTexts = gadgetInfo.GetComponentsInChildren<Text>();
                for (int i = 0, count = childTexts.Length; i < count; ++i)
                {
                    childTexts[i].text = text;
                }
            }
        }
    }
}
