/*
 * On start, if a boss avatar exists with fortress geometry, this hands the object's MinionGeometry
 * to that geometry so it can receive the fortress's minion sound source.
 */
using TalviNix;
using UnityEngine;

namespace TalviNix
{
  public class FortressMinionRegistration : MonoBehaviour {
    void Start()
    {
      if (BossAvatar.instance)
      {
        BossGeometry_Fortress geom = BossAvatar.instance.Geometry as BossGeometry_Fortress;
        if (geom)
        {
          geom.RegisterMinion(GetComponent<MinionGeometry>());
        }
      }
    }
  }
}
