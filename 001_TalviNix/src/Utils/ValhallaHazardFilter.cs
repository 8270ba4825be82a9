/*
 * Extends the object filter so that, after the base lists are prepared, every boss-arena actor
 * with a ValhallaHazardActor gets its minion's name set to minionOverride's name and stops showing
 * the map rim when activated.
 */
using UnityEngine;
using TalviNix.Assets;

namespace TalviNix.Utils
{
    public class ValhallaHazardFilter : GameObjectsFilter
    {
        public PrefabAssetReference minionOverride;

        protected override void _PrepareObjectLists()
        {
            base._PrepareObjectLists();
            foreach (GameObject go in BossArenaActorController.Instance.bossActivableActors)
            {
                ValhallaHazardActor hazardController = go.GetComponent<ValhallaHazardActor>();
                if (hazardController != null)
                {
                    hazardController.minion.name = minionOverride.name;
                    hazardController.showMapRimWhenActivated = false;
                }
            }
        }
    }
}
