/*
 * Per-mode asset set holding an icon and separate room prefabs and packed manager assets for local
 * and online play, with custom mode allowed by default.
 */
using UnityEngine;
using TalviNix.Assets;

namespace TalviNix
{
    /// <summary>
    /// Default GameModeAssets parameter
    /// </summary>
    [CreateAssetMenu(fileName = "GameModeAssets", menuName = "TalviNix/Config/Game/GameModeAssets")]
    public class GameModeAssets : ScriptableObject 
    {
        public Sprite icon;

        public GameObject localRoom;  
        public PackedAsset localManagers;

        public GameObject onlineRoom;
        public PackedAsset onlineManagers;


        public bool allowCustomMode = true;
                 
    }
}
