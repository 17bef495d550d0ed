// Replaces part of the outside library PacketParser that the program was built against: a small
// working replacement written from the program's calls.
using System.Collections.Generic;

namespace PacketParser.Packets
{
    /// <summary>A layer with ports: TCP, UDP or SCTP.</summary>
    public interface ITransportLayerPacket
    {
        ushort SourcePort { get; }
        ushort DestinationPort { get; }

        /// <summary>The TCP flags byte; 0 for UDP and SCTP.</summary>
        byte FlagsRaw { get; }
        IPv4Packet.RFC1700Protocols Protocol { get; }

        /// <summary>The header checksum (for SCTP the low 16 bits of its CRC32c).</summary>
        ushort Checksum { get; }
    }

    public class TcpPacket : AbstractPacket, ITransportLayerPacket
    {
        public TcpPacket(Frame parentFrame, int startIndex, int endIndex) : base(parentFrame, startIndex, endIndex)
        {
            Require(20);
            int headerLength = (Byte(12) >> 4) * 4;
            if (headerLength < 20) throw new System.IO.InvalidDataException("TCP data offset below 5");
            Require(headerLength);
            SourcePort = UInt16(0);
            DestinationPort = UInt16(2);
            SequenceNumber = UInt32(4);
            AcknowledgmentNumber = UInt32(8);
            FlagsRaw = Byte(13);
            WindowSize = UInt16(14);
            Checksum = UInt16(16);
            PayloadStartIndex = startIndex + headerLength;
        }

        public ushort SourcePort { get; }
        public ushort DestinationPort { get; }
        public uint SequenceNumber { get; }
        public uint AcknowledgmentNumber { get; }
        public byte FlagsRaw { get; }
        public Flags FlagBits => new Flags(FlagsRaw);
        public ushort WindowSize { get; }
        public ushort Checksum { get; }
        public IPv4Packet.RFC1700Protocols Protocol => IPv4Packet.RFC1700Protocols.TCP;
        public int PayloadDataLength => PacketEndIndex - PayloadStartIndex;

        public byte[] GetTcpPacketPayloadData()
        {
            return Bytes(PayloadStartIndex - PacketStartIndex, PayloadDataLength);
        }

        /// <summary>The eight flags of the TCP flags byte.</summary>
        public class Flags
        {
            private static readonly string[] Names = { "FIN", "SYN", "RST", "PSH", "ACK", "URG", "ECE", "CWR" };
            private readonly byte raw;

            public Flags(byte raw)
            {
                this.raw = raw;
            }

            public bool Fin => (raw & 0x01) != 0;
            public bool Synchronize => (raw & 0x02) != 0;
            public bool Reset => (raw & 0x04) != 0;
            public bool Push => (raw & 0x08) != 0;
            public bool Acknowledgement => (raw & 0x10) != 0;
            public bool UrgentPointer => (raw & 0x20) != 0;

            /// <summary>One value per flag, FIN first and CWR last.</summary>
            public IEnumerable<bool> GetFlagArray()
            {
                for (int i = 0; i < 8; i++) yield return (raw & (1 << i)) != 0;
            }

            /// <summary>The names of the flags that are set, e.g. "SYN, ACK"; empty when none is.</summary>
            public override string ToString()
            {
                List<string> set = new List<string>();
                for (int i = 0; i < 8; i++)
                    if ((raw & (1 << i)) != 0) set.Add(Names[i]);
                return string.Join(", ", set);
            }
        }
    }

    public class UdpPacket : AbstractPacket, ITransportLayerPacket
    {
        public UdpPacket(Frame parentFrame, int startIndex, int endIndex) : base(parentFrame, startIndex, endIndex)
        {
            Require(8);
            SourcePort = UInt16(0);
            DestinationPort = UInt16(2);
            if (UInt16(4) >= 8) Limit(UInt16(4));
            Checksum = UInt16(6);
            PayloadStartIndex = startIndex + 8;
            // DNS is parsed only on port 53.
            if (SourcePort == 53 || DestinationPort == 53) PayloadType = typeof(DnsPacket);
        }

        public ushort SourcePort { get; }
        public ushort DestinationPort { get; }
        public byte FlagsRaw => 0;
        public IPv4Packet.RFC1700Protocols Protocol => IPv4Packet.RFC1700Protocols.UDP;
        public ushort Checksum { get; }
    }

    public class SctpPacket : AbstractPacket, ITransportLayerPacket
    {
        public SctpPacket(Frame parentFrame, int startIndex, int endIndex) : base(parentFrame, startIndex, endIndex)
        {
            Require(12);
            SourcePort = UInt16(0);
            DestinationPort = UInt16(2);
            Checksum = UInt16(10);
            PayloadStartIndex = startIndex + 12;
        }

        public ushort SourcePort { get; }
        public ushort DestinationPort { get; }
        public byte FlagsRaw => 0;
        public IPv4Packet.RFC1700Protocols Protocol => IPv4Packet.RFC1700Protocols.SCTP;
        public ushort Checksum { get; }
    }

    /// <summary>ICMP or ICMPv6 message; after type, code and checksum the rest stays raw.</summary>
    public class IcmpPacket : AbstractPacket
    {
        public IcmpPacket(Frame parentFrame, int startIndex, int endIndex) : base(parentFrame, startIndex, endIndex)
        {
            Require(4);
            PayloadStartIndex = startIndex + 4;
        }
    }
}
