/*
 * Holds an optional map-rim object that starts hidden; ShowMapRim reports it as shown only when it
 * is assigned and active, and ignores set calls when it is unassigned.
 */
using UnityEngine;

namespace TalviNix
{
    public class HazardGeometry : ActorGeometry
    {
        public GameObject mapRim;

        protected override void Awake()
        {
            base.Awake();
            if (mapRim)
                mapRim.gameObject.SetActive(false);
        }

        public bool ShowMapRim
        {
            get
            {
                if (mapRim)
                    if (mapRim.gameObject.activeSelf)
                        return true;
                return false;
            }
            set
            {
                if (mapRim != null)
                    mapRim.gameObject.SetActive(value);
            }
        }
    }
}
