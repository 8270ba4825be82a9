// Stand-in for TextMeshPro's TMPro.TMP_SpriteAsset: the sprite sheet that <sprite=N> tags draw from (an asset handle here).
using UnityEngine;

namespace TMPro
{
    public class TMP_SpriteAsset : ScriptableObject
    {
    }
}
