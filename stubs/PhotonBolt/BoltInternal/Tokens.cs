// Stand-in for Bolt's token registry: registered token classes get a one-byte id that goes in front of their bytes.
using System;
using System.Collections.Generic;
using Bolt;
using UdpKit;
using UnityEngine;

namespace BoltInternal
{
    internal static class Tokens
    {
        static readonly List<Func<IProtocolToken>> s_factories = new List<Func<IProtocolToken>>();
        static readonly Dictionary<Type, byte> s_ids = new Dictionary<Type, byte>();

        /// <summary>Ids follow the order of registration, so both ends must register alike.</summary>
        internal static void Register<T>() where T : IProtocolToken, new()
        {
            if (s_ids.ContainsKey(typeof(T)))
            {
                return;
            }
            if (s_factories.Count == byte.MaxValue)
            {
                throw new InvalidOperationException("Bolt: too many token classes");
            }
            s_factories.Add(() => new T());
            s_ids[typeof(T)] = (byte)s_factories.Count;
        }

        internal static void Clear()
        {
            s_factories.Clear();
            s_ids.Clear();
        }

        /// <summary>A token of an unregistered class cannot travel: it is logged and sent as null.</summary>
        internal static void Write(UdpPacket packet, IProtocolToken token)
        {
            byte id = 0;
            if (token != null && !s_ids.TryGetValue(token.GetType(), out id))
            {
                Debug.LogError("Bolt: token class " + token.GetType() + " is not registered, it is sent as null");
            }
            packet.WriteByte(id);
            if (id != 0)
            {
                token.Write(packet);
            }
        }

        internal static IProtocolToken Read(UdpPacket packet)
        {
            byte id = packet.ReadByte();
            if (id == 0)
            {
                return null;
            }
            if (id > s_factories.Count)
            {
                Debug.LogError("Bolt: received a token of unknown id " + id);
                return null;
            }
            IProtocolToken token = s_factories[id - 1]();
            token.Read(packet);
            return token;
        }

        internal static byte[] ToBytes(IProtocolToken token)
        {
            UdpPacket packet = new UdpPacket();
            Write(packet, token);
            return packet.ToArray();
        }

        internal static IProtocolToken FromBytes(byte[] bytes)
        {
            return bytes == null ? null : Read(new UdpPacket(bytes));
        }

        /// <summary>The token as the other end reads it.</summary>
        internal static IProtocolToken RoundTrip(IProtocolToken token)
        {
            return FromBytes(ToBytes(token));
        }
    }
}
