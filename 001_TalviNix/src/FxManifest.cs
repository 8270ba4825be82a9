/*
 * Asset listing effect prefabs; Register hands each one to the effects manager and does nothing if
 * no manager exists.
 */
using UnityEngine;

namespace TalviNix
{
  [CreateAssetMenu(fileName = "FXManifest", menuName = "TalviNix/Config/Manifest/FX")]
  public class FxManifest : PrefabsList
  {
    public override void Register()
    {
      if (GameManagers.Fx != null)
        for (int i = 0; i < prefabs.Length; ++i)
        {
          GameManagers.Fx.RegisterFx(prefabs[i]);
        }
    }
  }
}
