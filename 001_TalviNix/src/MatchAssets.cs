/*
 * Match-wide asset set of manager prefabs, platform camera rigs, a mixer snapshot, hero, boss and
 * loot cinematics and a manifest section; SurvivalMatchAssets and VersusMatchAssets extend it with
 * mode-specific assets.
 */
using TalviNix.Assets;
using UnityEngine;
using UnityEngine.Audio;

namespace TalviNix
{
    /// <summary>
    /// Contains a list of assets for a Hero vs Boss mode
    /// </summary>
    [CreateAssetMenu(fileName = "MatchAssets", menuName = "TalviNix/Config/Game/MatchAssets")]
    public class MatchAssets : ScriptableObject
    {
        [Header("Managers")] 
        public GameObject hudManager;
        public GameObject fxManager;
        public PlatformAsset cameraRig;
        public PlatformAsset alternateCameraRig;

        [Header("Sounds")]
        public AudioMixerSnapshot mixerSnapshot;

        [Header("Cinematics")]
        public PlatformAsset heroCinematic;
        public PlatformAsset bossCinematic;
        public PlatformAsset lootCinematic;   

        [Header("Objects")]
        public AssetManifestSection manifests;
    }
}
