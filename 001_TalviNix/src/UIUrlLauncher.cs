/*
 * Receives its address from a platform asset. Set takes the text of a TextAsset and ignores the
 * key and any other asset type, and Show opens a non-empty address through the platform network.
 */
using UnityEngine;

namespace TalviNix
{
    public class UIUrlLauncher : MonoBehaviour, IPlatformAssetTarget
    {
        public string url;

        public void Set(string key, Object data)
        {
            TextAsset textAsset = data as TextAsset;
            if (textAsset)
            {
                url = textAsset.text;
            }
        }

        public void Show()
        {
            if (!string.IsNullOrEmpty(url))
            {
                PlatformManager.Instance.Network.OpenUrl(url);
            }
        }
    }
}
