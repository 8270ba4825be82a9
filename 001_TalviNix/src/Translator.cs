using System;
using System.Security.Cryptography;
using System.Text;

namespace TalviNix
{
    /// <summary>
    /// This project's stand-in for the game's missing packer, not the game's own scheme: a plain
    /// reversible keyed packing that the game's saves and invite strings round-trip through (bytes
    /// XORed with a stream drawn from the key, behind a four-byte check; strings as base64). It
    /// recovers no string the original hid. Unpacking with another key or damaged data gives null.
    /// </summary>
    public class Translator
    {
        public static Translator Instance { get; } = new Translator();

        /// <summary>
        /// Password of the bundled Twitch certificate; null means the certificate has none.
        /// </summary>
        public string certPack;

        private const int c_CheckSize = 4;

        public static string Pack(string data, string key)
        {
            return Convert.ToBase64String(PackBytes(Encoding.UTF8.GetBytes(data), key));
        }

        public static string Unpack(string data, string key)
        {
            byte[] packed;
            try
            {
                packed = Convert.FromBase64String(data);
            }
            catch (FormatException)
            {
                return null;
            }

            byte[] bytes = UnpackBytes(packed, key);
            return bytes != null ? Encoding.UTF8.GetString(bytes) : null;
        }

        public static byte[] PackBytes(byte[] data, string key)
        {
            byte[] packed = new byte[c_CheckSize + data.Length];
            Array.Copy(_Check(data, key), packed, c_CheckSize);
            Array.Copy(data, 0, packed, c_CheckSize, data.Length);
            _Xor(packed, key);
            return packed;
        }

        public static byte[] UnpackBytes(byte[] data, string key)
        {
            if (data == null || data.Length < c_CheckSize)
                return null;

            byte[] unpacked = (byte[])data.Clone();
            _Xor(unpacked, key);

            byte[] result = new byte[unpacked.Length - c_CheckSize];
            Array.Copy(unpacked, c_CheckSize, result, 0, result.Length);

            byte[] check = _Check(result, key);
            for (int i = 0; i < c_CheckSize; i++)
            {
                if (check[i] != unpacked[i])
                    return null;
            }
            return result;
        }

        private static byte[] _Check(byte[] data, string key)
        {
            using (SHA256 sha = SHA256.Create())
            {
                byte[] keyBytes = Encoding.UTF8.GetBytes(key ?? "");
                sha.TransformBlock(keyBytes, 0, keyBytes.Length, null, 0);
                sha.TransformFinalBlock(data, 0, data.Length);
                return sha.Hash;
            }
        }

        /// <summary>
        /// The stream is SHA-256 of the key and a block counter, 32 bytes per block.
        /// </summary>
        private static void _Xor(byte[] data, string key)
        {
            byte[] keyBytes = Encoding.UTF8.GetBytes(key ?? "");
            byte[] block = new byte[keyBytes.Length + 4];
            Array.Copy(keyBytes, block, keyBytes.Length);

            using (SHA256 sha = SHA256.Create())
            {
                byte[] stream = null;
                for (int i = 0; i < data.Length; i++)
                {
                    if (i % 32 == 0)
                    {
                        BitConverter.GetBytes(i / 32).CopyTo(block, keyBytes.Length);
                        stream = sha.ComputeHash(block);
                    }
                    data[i] ^= stream[i % 32];
                }
            }
        }
    }
}
