// Stand-in for Unity's UnityEngine.Texture: a texture's size, kept (nothing is uploaded).
namespace UnityEngine
{
    public class Texture : Object
    {
        internal int _width;
        internal int _height;

        public int width => _width;
        public int height => _height;
    }
}
