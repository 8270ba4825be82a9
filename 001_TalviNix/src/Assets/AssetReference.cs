/*
 * Named asset references, typed by the kind of asset they point to, that can be used anywhere a
 * string name is expected.
 */
using UnityEngine;

namespace TalviNix.Assets
{
    public class AssetReference
    {
        public string name;

        static public implicit operator string(AssetReference r)
        {
            // The conversion uses the name alone; the type parameter plays no part.
            return r.name;
        }
    }

    public class AssetReference<T> : AssetReference where T : Object
    {
    }

    [System.Serializable]
    public class PrefabAssetReference : AssetReference<GameObject>
    {
    }

    [System.Serializable]
    public class DataAssetReference : AssetReference<ScriptableObject>
    {
    }
}
