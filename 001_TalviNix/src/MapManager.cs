/*
 * Registers itself as the current match mode's map manager on Awake and clears that link on
 * destroy; Assets looks up the SceneAssets on this same object on each access.
 */
using UnityEngine;

namespace TalviNix
{
    public class MapManager : MonoBehaviour
    {
        public PlayerAttachment attachment;
        public SceneAssets Assets => GetComponent<SceneAssets>();
        
        void Awake()
        {
            if (GameManagers.Match != null && GameManagers.Match.Mode)
            {
                GameManagers.Match.Mode.MapManager = this;
            }
        }

        void OnDestroy()
        {
            if (GameManagers.Match != null && GameManagers.Match.Mode)
            {
                GameManagers.Match.Mode.MapManager = null;
            }
        }
    }

}
