// Stand-in for Unity's UnityEngine.Font: a placeholder asset for UI text; it holds no glyphs.
namespace UnityEngine
{
    public sealed class Font : Object
    {
        public void RequestCharactersInTexture(string characters) { }

        /// <summary>No glyph is ever in the texture here.</summary>
        public bool GetCharacterInfo(char ch, out CharacterInfo info)
        {
            info = default;
            return false;
        }
    }
}
