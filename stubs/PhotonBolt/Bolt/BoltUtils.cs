// Stand-in for Bolt.Utils' BoltUtils: array copy, session tokens and vector packing.
using UdpKit;
using UdpKit.Platform.Photon;
using UnityEngine;

namespace Bolt.Utils
{
    public static class BoltUtils
    {
        public static T[] CloneArray<T>(T[] array)
        {
            return array == null ? null : (T[])array.Clone();
        }

        public static IProtocolToken GetProtocolToken(this UdpSession session)
        {
            PhotonSession photonSession = session as PhotonSession;
            return photonSession != null ? photonSession.GetProtocolToken() : null;
        }

        public static void WriteVector2(this UdpPacket packet, Vector2 value)
        {
            packet.WriteFloat(value.x);
            packet.WriteFloat(value.y);
        }

        public static Vector2 ReadVector2(this UdpPacket packet)
        {
            float x = packet.ReadFloat();
            return new Vector2(x, packet.ReadFloat());
        }

        public static void WriteVector3(this UdpPacket packet, Vector3 value)
        {
            packet.WriteFloat(value.x);
            packet.WriteFloat(value.y);
            packet.WriteFloat(value.z);
        }

        public static Vector3 ReadVector3(this UdpPacket packet)
        {
            float x = packet.ReadFloat();
            float y = packet.ReadFloat();
            return new Vector3(x, y, packet.ReadFloat());
        }
    }
}
