/*
 * Identifies a flow by its two endpoints, its protocol and an optional VLAN. The endpoints are
 * stored in a fixed byte order, so both directions of a conversation produce equal tuples.
 * Ordering, equality and hashing use the two endpoints and the protocol. The class also serves as
 * a comparer for endpoints and addresses, and its hash picks a semi-transparent display colour for
 * each flow.
 */
using PacketParser.Packets;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Net;
using System.Xml.Serialization;

namespace FlowUtils
{
    [Serializable]
    public sealed class FiveTuple : IComparable<FiveTuple>, IEqualityComparer<FiveTuple>, IEquatable<FiveTuple>,
        IComparer<IPEndPoint>, IEqualityComparer<IPEndPoint>, IEqualityComparer<IPAddress>, IComparable
    {
        private FiveTuple()
        {
        }

        public FiveTuple(IIPPacket ipPacket, ITransportLayerPacket transportPacket, IPv4Packet.RFC1700Protocols protocol,
            ushort? vlan = null) :
            this(new IPEndPoint(ipPacket.SourceIPAddress, transportPacket.SourcePort), new IPEndPoint(ipPacket.DestinationIPAddress, transportPacket.DestinationPort), protocol, vlan)
        {
        }

        public FiveTuple(IPEndPoint first, IPEndPoint second, IPv4Packet.RFC1700Protocols protocol,
            ushort? vlan = null)
        {
            Protocol = protocol;
            SerializableIpEndPointSmall = new SerializableIpEndPoint();
            SerializableIpEndPointBig = new SerializableIpEndPoint();
            // Sorting by Compare makes A to B and B to A give the same Small and Big endpoints.
            if (Compare(first, second) < 0)
            {
                SerializableIpEndPointSmall.IpEndPoint = first;
                SerializableIpEndPointBig.IpEndPoint = second;
            }
            else
            {
                SerializableIpEndPointSmall.IpEndPoint = second;
                SerializableIpEndPointBig.IpEndPoint = first;
            }

            // VLAN takes no part in comparison or hashing.
            VLAN = vlan;
        }

        public IPv4Packet.RFC1700Protocols Protocol { get; set; }

        public ushort? VLAN { get; set; }

        public IPEndPoint EndPointSmall => SerializableIpEndPointSmall.IpEndPoint;

        public IPEndPoint EndPointBig => SerializableIpEndPointBig.IpEndPoint;

        public SerializableIpEndPoint SerializableIpEndPointSmall { get; set; }

        public SerializableIpEndPoint SerializableIpEndPointBig { get; set; }

        /// <summary>
        /// Addresses compare as strings, so the order is textual, not numeric: an address ending
        /// .10 sorts before one ending .9. Ports then compare numerically, and the protocol decides
        /// last.
        /// </summary>
        public int CompareTo(FiveTuple other)
        {
            var ip1 = EndPointSmall.Address.ToString();
            var ip2 = other.EndPointSmall.Address.ToString();
            var compare = ip1.CompareTo(ip2);
            if (compare != 0)
            {
                return compare;
            }

            ip1 = EndPointBig.Address.ToString();
            ip2 = other.EndPointBig.Address.ToString();
            compare = ip1.CompareTo(ip2);
            if (compare != 0)
            {
                return compare;
            }

            compare = EndPointSmall.Port.CompareTo(other.EndPointSmall.Port);
            if (compare != 0)
            {
                return compare;
            }

            compare = EndPointBig.Port.CompareTo(other.EndPointBig.Port);
            if (compare != 0)
            {
                return compare;
            }

            return Protocol.CompareTo(other.Protocol);
        }

        public override int GetHashCode()
        {
            // The bytes of Small, then Big, then the protocol byte are folded into the hash. VLAN
            // is left out, matching Equals.
            var bytes = GetBytes(EndPointSmall);
            GetBytes(bytes, EndPointBig);
            bytes.Add((byte)Protocol);
            return NetworkHelper.XorFold(bytes);
        }

        public Color GetColor()
        {
            var hash = GetHashCode();
            // The low byte sets one colour channel and its complement, 256 - first, sets another;
            // the complement wraps to 0 when first is 0. The bits above the low byte, taken modulo
            // 3, pick the channel pair, and alpha is fixed at 0x88. Example: hash 0x1234 gives
            // first 52, second 204 and 0x12 % 3 = 0, so red 52 and green 204.
            var first = (byte)hash;
            var second = (byte)(256 - first);
            switch (((uint)hash >> 8) % 3)
            {
                case 0:
                    return Color.FromArgb(unchecked((int)0x88000000) | first << 16 | second << 8);
                case 1:
                    return Color.FromArgb(unchecked((int)0x88000000) | first << 16 | second);
                case 2:
                    return Color.FromArgb(unchecked((int)0x88000000) | first << 8 | second);
                default:
                    return Color.FromArgb(unchecked((int)0x88FFFFFF));
            }
        }

        /// <summary>
        /// Equality means CompareTo returns zero, so it uses the same fields as that method.
        /// </summary>
        public bool Equals(FiveTuple other)
        {
            return CompareTo(other) == 0;
        }

        public bool Equals(FiveTuple xx, FiveTuple yy)
        {
            return xx.Equals(yy);
        }

        public int GetHashCode(FiveTuple ff)
        {
            return ff.GetHashCode();
        }

        private static List<byte> GetBytes(IPEndPoint endPoint)
        {
            var list = new List<byte>();
            GetBytes(list, endPoint);
            return list;
        }

        /// <summary>
        /// Appends the address bytes (4 for IPv4, 16 for IPv6), then the port as 4 bytes from
        /// BitConverter, and returns how many bytes were added.
        /// </summary>
        private static int GetBytes(List<byte> list, IPEndPoint endPoint)
        {
            var count = list.Count;
            list.AddRange(endPoint.Address.GetAddressBytes());
            list.AddRange(BitConverter.GetBytes(endPoint.Port));
            return list.Count - count;
        }

        /// <summary>
        /// Shorter byte lists sort first, so IPv4 endpoints come before IPv6 ones; lists of equal
        /// length compare byte by byte. Port bytes follow machine byte order, so on a little-endian
        /// machine port 256 sorts before port 1.
        /// </summary>
        public int Compare(IPEndPoint x, IPEndPoint y)
        {
            var bytesX = GetBytes(x);
            var bytesY = GetBytes(y);
            if (bytesX.Count != bytesY.Count)
            {
                return bytesX.Count - bytesY.Count;
            }

            for (var i = 0; i < bytesX.Count; ++i)
            {
                if (bytesX[i] != bytesY[i])
                {
                    return bytesX[i] - bytesY[i];
                }
            }

            return 0;
        }

        public bool TrySetProtocol(IPv4Packet.RFC1700Protocols protocol)
        {
            // The protocol can be set only while it is still 255. Otherwise the method returns
            // false and keeps the current value.
            if ((int)Protocol != 255)
            {
                return false;
            }

            this.Protocol = protocol;
            return true;
        }

        public override string ToString()
        {
            return EndPointSmall.ToString() + ';' + EndPointBig.ToString() + ';' + Protocol.ToString();
        }

        /// <summary>
        /// Two addresses are equal when their string forms match.
        /// </summary>
        public bool Equals(IPAddress x, IPAddress y)
        {
            return x.ToString().Equals(y.ToString());
        }

        public int GetHashCode(IPAddress p)
        {
            return p.GetHashCode();
        }

        public bool Equals(IPEndPoint x, IPEndPoint y)
        {
            return Compare(x, y) == 0;
        }

        public int GetHashCode(IPEndPoint p)
        {
            return NetworkHelper.XorFold(GetBytes(p));
        }

        public int CompareTo(object obj)
        {
            var o = obj as FiveTuple;
            if (o != null)
            {
                return CompareTo(o);
            }

            // Objects that are not FiveTuples are ordered by hash code.
            return GetHashCode().CompareTo(obj.GetHashCode());
        }
    }
}
