// Stand-in for Unity's UnityEngine.Texture2D: its size; raw pixel bytes given to it are checked for length (4 bytes a pixel), not kept.
using System;

namespace UnityEngine
{
    public sealed class Texture2D : Texture
    {
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true, false) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            _width = width;
            _height = height;
        }

        public void LoadRawTextureData(byte[] data)
        {
            if (data == null) throw new ArgumentNullException(nameof(data));
            if (data.Length < _width * _height * 4) throw new UnityException("LoadRawTextureData: not enough data provided (will result in overread).");
        }

        /// <summary>Nothing to upload.</summary>
        public void Apply() { }
    }

    public enum TextureFormat
    {
        RGBA32 = 4
    }
}
