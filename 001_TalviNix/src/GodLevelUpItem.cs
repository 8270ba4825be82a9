/*
 * Short-lived label that shows a level number, hands the given ItemProvider to its color helper,
 * and destroys its own object after lifeTime seconds.
 */
using TalviNix.Progression;
using TalviNix.Utils;
using UnityEngine;

namespace TalviNix
{
    public class GodLevelUpItem : MonoBehaviour
    {
        public TextMesh       textMesh;
        public GodColorHelper godColor;
        
        public void Show(ItemProvider god, int level, float lifeTime)
        {
            textMesh.text = level.ToString();
            godColor.godColorProvider = god;

            Destroy(gameObject, lifeTime);
        }
    }
}
