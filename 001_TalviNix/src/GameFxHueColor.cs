/*
 * Effect that places itself as the base class does, then tints every child particle system with a
 * hue taken from the second data array.
 */
using UnityEngine;

namespace TalviNix
{
  public class GameFxHueColor : GameFx
  {
    /// <summary>
    /// Replaces the base PlayFx instead of calling it, so the alive timer reset, the onPlay event
    /// and the damage number forwarding do not run here.
    /// </summary>
    public override bool PlayFx(GameFxManager.PlayFxData fxData)
    {
      if (fxData != null && fxData.data != null)
      {
        if (fxData.data.Length > 0)
          transform.position = fxData.data[0];

        if (fxData.data.Length > 1)
          transform.rotation = Quaternion.LookRotation(fxData.data[1]);

        if (fxData.data.Length > 2)
          transform.SetGlobalScale(fxData.data[2]);
      }

      if (particleSys)
      {
        particleSys.Play(true);
      }

      if (fxLight)
      {
        fxLight.enabled = true;
      }

      PlaySound();

      if (fxData != null && fxData.data2.Length > 0)
      {
        // data2[0].x is the hue, used at full saturation and brightness; for example, 0.5 gives
        // cyan (0, 1, 1).
        Color hueColor = Color.HSVToRGB(fxData.data2[0].x, 1, 1);

        foreach (ParticleSystem ps in GetComponentsInChildren<ParticleSystem>())
        {

          var main = ps.main;
          main.startColor = hueColor.WithA(main.startColor.color.a);
        }
      }

      return true;
    }
  }
}
