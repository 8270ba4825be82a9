/*
 * Asset created from the editor's Create menu, listing in order the sprites LoadingScreen shows
 * and the seconds each stays at full opacity.
 */
using UnityEngine;

namespace TalviNix.UI
{

    [CreateAssetMenu(fileName = "LoadingScreenConfig", menuName = "TalviNix/Config/LoadingScreens")]
    public class LoadingScreenConfiguration : ScriptableObject
    {
        [System.Serializable]
        public class Screen
        {
            public Sprite screen;
            public float duration;
        }

        public Screen[] screens;
    }
}
