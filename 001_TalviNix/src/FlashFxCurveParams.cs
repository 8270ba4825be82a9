/*
 * Asset holding the curves, gradient and duration that configure a flash effect.
 */
using UnityEngine;

namespace TalviNix
{
  [CreateAssetMenu(fileName = "CurveSet", menuName = "TalviNix/Config/Misc/FlashFxCurveSet")]
  public class FlashFxCurveParams : ScriptableObject
  {
    public AnimationCurve flashIntensityCurve;
    public AnimationCurve rimPowerCurve;
    public Gradient gradient;
    public float flashDuration;
  }
}
