/*
 * Spawns a random prefab from the list as a child of this object, and spawns nothing if no list is
 * set.
 */
namespace TalviNix
{
    using UnityEngine;
    using Gameplay;

    public class PrefabListSpawnerAction : Action
    {
        public PrefabsList list;

        public override void Run()
        {
            if (list)
            {
                Instantiate(list.GetRandomObject(), transform);
            }
        }
    }
}
