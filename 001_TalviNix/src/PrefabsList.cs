/*
 * Asset listing prefabs; GetObject finds one by name through a dictionary built on its first call,
 * and GetRandomObject picks one uniformly.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "PrefabsList", menuName = "TalviNix/Config/Misc/PrefabsList")]
public class PrefabsList : TalviNix.Assets.AssetManifest {

    // ---------------------------------------------------------------------- 
    // public  
    // ---------------------------------------------------------------------- 

    public GameObject[]     prefabs;

    public GameObject GetObject(string name) {
        // The map is built only once, so prefabs added to the array later are not found by name.
        if (_nameToPrefabMap == null) {
            _nameToPrefabMap = new Dictionary<string, GameObject>();

            for (int i = 0; i < this.prefabs.Length; i++) {
                if (this.prefabs[i] != null) {
                    // Dictionary.Add throws when two prefabs share a name, and the partly filled
                    // map stays in place for later calls.
                    _nameToPrefabMap.Add(this.prefabs[i].name, this.prefabs[i]);
                }
            }
        }

        GameObject g = null;
        // A name that is not in the map returns null rather than throwing.
        _nameToPrefabMap.TryGetValue(name, out g);
        return g;
    }

    public GameObject GetRandomObject() {
        if (this.prefabs != null && this.prefabs.Length > 0) {
            // Integer Random.Range excludes the maximum, so any index from 0 to Length-1 can be
            // picked.
            return this.prefabs[Random.Range(0, this.prefabs.Length)];
        }

        return null;
    }

    // ---------------------------------------------------------------------- 
    // private  
    // ---------------------------------------------------------------------- 

    Dictionary<string, GameObject> _nameToPrefabMap;
}
