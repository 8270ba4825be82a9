/*
 * Each LateUpdate snaps this object to the target's world position and rotation, if a target is
 * set.
 */
using UnityEngine;
namespace TalviNix
{
  public class LateUpdateFollow : MonoBehaviour
  {
    public Transform target;

    void LateUpdate()
    {
      if(target)
      {
        transform.SetPositionAndRotation(target.transform.position, target.transform.rotation);
      }
    }
  }
}
