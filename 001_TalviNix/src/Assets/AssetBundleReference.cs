/*
 * Tracks one asset bundle's load state, reference count, dependencies and any error. Load or
 * SetError settles the state, HasLoadedDependencies gates a bundle on its dependencies, and Unload
 * releases the bundle once the count reaches zero.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TalviNix.Assets
{
    public class AssetBundleReference
    {
        public string name;
        public AssetBundle bundle;
        public int count;
        public AssetBundleState state;
        public List<AssetBundleReference> dependencies;
        public string error;
        public long dataSize;

        public AssetBundleReference(string name)
        {
            this.name = name;
            state = AssetBundleState.PENDING;
            bundle = null;
            count = 0;
            dataSize = 0;
        }

        public bool HasLoadedDependencies()
        {
            if (dependencies == null)
            {
                return true;
            }

            // Returns at the first dependency that is errored (true) or not yet loaded (false), so
            // an errored dependency counts as settled rather than blocking.
            for (int i = 0; i < dependencies.Count; ++i)
            {
                if(dependencies[i].state == AssetBundleState.ERROR)
                {
                    return true;
                }

                if(dependencies[i].state != AssetBundleState.LOADED)
                {
                    return false;
                }
            }

            return true;
        }

        public void Load(AssetBundle bundle, long dataSize)
        {
            this.bundle = bundle;
            this.dataSize = dataSize;
            state = AssetBundleState.LOADED;
        }

        public bool Unload(bool unloadObjects)
        {
            // Only the call that takes count from 1 to 0 unloads the bundle and returns true; a
            // count of 2 needs two calls.
            count--;

            if (count == 0)
            {
                bundle.Unload(unloadObjects);
                return true;
            }

            return false;
        }

        public void SetError(string error)
        {
            this.error = error;
            state = AssetBundleState.ERROR;
        }
    }
}
