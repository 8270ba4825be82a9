/*
 * A prefab list, creatable from the asset menu, that adds itself to GameObjectsLibrary when
 * registered. An extension method looks up a prefab reference in that library by its string form.
 */
using UnityEngine;

namespace TalviNix
{
    [CreateAssetMenu(fileName = "PrefabManifest", menuName = "TalviNix/Config/Manifest/Prefabs")]
    public class PrefabsManifest : PrefabsList
    {
        public override void Register()
        {
            GameObjectsLibrary.AddLibrary(this);
        }
    }

    public static class PrefabAssetExtensions
    {
        public static GameObject GetPrefab(this Assets.PrefabAssetReference pr)
        {
            return GameObjectsLibrary.GetObject((string)pr);
        }
    }
}
