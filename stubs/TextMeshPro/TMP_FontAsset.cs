// Stand-in for TextMeshPro's TMPro.TMP_FontAsset: a TMP font (an asset handle here; it holds no glyphs).
using UnityEngine;

namespace TMPro
{
    public class TMP_FontAsset : ScriptableObject
    {
    }
}
