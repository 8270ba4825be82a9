// Stand-in for Unity's UnityEngine.CharacterInfo: a font glyph's metrics (none are computed here).
namespace UnityEngine
{
    public struct CharacterInfo
    {
    }
}
