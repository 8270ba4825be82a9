/*
 * Effect asset reference that looks up its runtime effect id by name from the effects manager and
 * caches it.
 */
using System;
using TalviNix.Assets;
using UnityEngine;

namespace TalviNix
{
  [Serializable]
  public class GameFxAssetReference : AssetReference<GameObject>
  {
    int _id;

    public int Id
    {
      get
      {
        // Zero means the id is not resolved yet, so the lookup is retried until the manager exists
        // and returns a non-zero id.
        if (_id == 0 && GameManagers.Fx != null)
        {
          _id = GameManagers.Fx.GetFxId(name);
        }
        return _id;
      }
    }

    public static implicit operator int(GameFxAssetReference r)
    {
      return r.Id;
    }
  }
}
