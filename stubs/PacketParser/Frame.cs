// Replaces part of the outside library PacketParser that the program was built against: a small
// working replacement written from the program's calls.
using System;
using System.Collections.Generic;
using System.IO;
using PacketParser.Packets;
using SharedUtils.Pcap;

namespace PacketParser
{
    public static class PacketFactory
    {
        /// <summary>
        /// The type of a frame's first layer for a link type: EthernetPacket, IIPPacket (raw IP
        /// of either version), IPv4Packet, IPv6Packet, or RawPacket for anything else.
        /// </summary>
        public static Type GetPacketType(PcapFrame.DataLinkTypeEnum dataLinkType)
        {
            switch (dataLinkType)
            {
                case PcapFrame.DataLinkTypeEnum.LINK_LAYER_ETHERNET: return typeof(EthernetPacket);
                case PcapFrame.DataLinkTypeEnum.LINK_LAYER_RAW: return typeof(IIPPacket);
                case PcapFrame.DataLinkTypeEnum.LINK_LAYER_IPV4: return typeof(IPv4Packet);
                case PcapFrame.DataLinkTypeEnum.LINK_LAYER_IPV6: return typeof(IPv6Packet);
                default: return typeof(RawPacket);
            }
        }
    }

    /// <summary>
    /// One captured frame, parsed at construction into its layers, outermost first (for example
    /// EthernetPacket, IPv4Packet, UdpPacket, DnsPacket). Bytes that are not understood, or a layer
    /// that cannot be parsed, end the list as a RawPacket; the layers before it are kept.
    /// </summary>
    public class Frame
    {
        private readonly List<AbstractPacket> packets = new List<AbstractPacket>();

        /// <param name="packetType">type of the first layer, from PacketFactory.GetPacketType</param>
        /// <param name="truncated">whether the capture cut the frame short; lengths in the headers are
        /// always limited to the captured bytes, so parsing does not depend on it</param>
        /// <param name="parseApplicationLayer">false stops before DNS, which then stays a RawPacket</param>
        public Frame(DateTime timestamp, byte[] data, Type packetType, long frameNumber, bool truncated, bool parseApplicationLayer)
        {
            Timestamp = timestamp;
            Data = data;
            FrameNumber = frameNumber;
            this.parseApplicationLayer = parseApplicationLayer;
            Parse(packetType);
        }

        private readonly bool parseApplicationLayer;

        public DateTime Timestamp { get; }
        public byte[] Data { get; }
        public long FrameNumber { get; }
        public IEnumerable<AbstractPacket> PacketList => packets;

        private void Parse(Type type)
        {
            int start = 0, end = Data.Length;
            while (start < end)
            {
                AbstractPacket packet = null;
                if (type != null)
                {
                    try
                    {
                        packet = Create(type, start, end);
                    }
                    catch (InvalidDataException)
                    {
                    }
                }
                if (packet == null)
                {
                    packets.Add(new RawPacket(this, start, end));
                    return;
                }
                packets.Add(packet);
                type = packet.PayloadType;
                start = packet.PayloadStartIndex;
                end = packet.PacketEndIndex;
            }
        }

        private AbstractPacket Create(Type type, int start, int end)
        {
            if (type == typeof(IIPPacket) || type == typeof(IPv4Packet) || type == typeof(IPv6Packet))
                return Data[start] >> 4 == 6 ? new IPv6Packet(this, start, end) : (AbstractPacket)new IPv4Packet(this, start, end);
            if (type == typeof(EthernetPacket)) return new EthernetPacket(this, start, end);
            if (type == typeof(VlanTagPacket)) return new VlanTagPacket(this, start, end);
            if (type == typeof(TcpPacket)) return new TcpPacket(this, start, end);
            if (type == typeof(UdpPacket)) return new UdpPacket(this, start, end);
            if (type == typeof(SctpPacket)) return new SctpPacket(this, start, end);
            if (type == typeof(IcmpPacket)) return new IcmpPacket(this, start, end);
            if (type == typeof(DnsPacket) && parseApplicationLayer) return new DnsPacket(this, start, end);
            return null;
        }
    }
}
