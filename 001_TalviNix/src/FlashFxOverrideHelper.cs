/*
 * On start, waits until the effects manager exists, then replaces its flash configuration with
 * this object's asset.
 */
using System.Collections;
using UnityEngine;

namespace TalviNix
{

  public class FlashFxOverrideHelper : MonoBehaviour
  {
    public FlashFxCurveParams curveParams;

    void Start()
    {
      StartCoroutine(_WaitForFxManagerRoutine());
    }

    IEnumerator _WaitForFxManagerRoutine()
    {
      yield return new WaitUntil(() => GameManagers.Fx != null);
      GameManagers.Fx.flashConfig = curveParams;
    }
  }
}
