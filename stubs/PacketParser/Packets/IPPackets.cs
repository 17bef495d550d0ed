// Replaces part of the outside library PacketParser that the program was built against: a small
// working replacement written from the program's calls.
using System;
using System.Net;

namespace PacketParser.Packets
{
    public interface IIPPacket
    {
        IPAddress SourceIPAddress { get; }
        IPAddress DestinationIPAddress { get; }

        /// <summary>Protocol of the layer after the IP header (and after IPv6 extension headers).</summary>
        IPv4Packet.RFC1700Protocols NextRFC1700Protocol { get; }

        /// <summary>Same as NextRFC1700Protocol.</summary>
        IPv4Packet.RFC1700Protocols Protocol { get; }

        /// <summary>IPv4 time to live or IPv6 hop limit.</summary>
        byte HopLimit { get; }
    }

    public class IPv4Packet : AbstractPacket, IIPPacket
    {
        /// <summary>
        /// IANA "Assigned Internet Protocol Numbers". Several numbers have more than one name.
        /// Members are declared in ascending order, and within a number the names are placed so
        /// that ToString (a binary search over the values in declaration order, on both Mono and
        /// .NET Framework) returns the short keyword: TCP, UDP, ICMP, IGMP, GRE, ICMPv6, SCTP.
        /// Adding or removing a member moves those positions; check the names again after that.
        /// </summary>
        public enum RFC1700Protocols : byte
        {
            HOPOPT = 0, ICMP = 1, InternetControlMessageProtocol = 1, IGMP = 2,
            InternetGroupManagementProtocol = 2, GGP = 3, IPv4 = 4, ST = 5, TCP = 6, Tcp = 6,
            TransmissionControlProtocol = 6, CBT = 7, EGP = 8, IGP = 9, BBN_RCC_MON = 10, NVP_II = 11,
            PUP = 12, ARGUS = 13, EMCON = 14, XNET = 15, CHAOS = 16, Udp = 17, UserDatagramProtocol = 17,
            UDP = 17, MUX = 18, DCN_MEAS = 19, HMP = 20, PRM = 21, XNS_IDP = 22, TRUNK_1 = 23,
            TRUNK_2 = 24, LEAF_1 = 25, LEAF_2 = 26, RDP = 27, IRTP = 28, ISO_TP4 = 29, NETBLT = 30,
            MFE_NSP = 31, MERIT_INP = 32, DCCP = 33, ThreePC = 34, IDPR = 35, XTP = 36, DDP = 37,
            IDPR_CMTP = 38, TPPlusPlus = 39, IL = 40, IPv6 = 41, SDRP = 42, IPv6_Route = 43,
            IPv6_Frag = 44, IDRP = 45, RSVP = 46, GRE = 47, GenericRoutingEncapsulation = 47, DSR = 48,
            BNA = 49, ESP = 50, AH = 51, I_NLSP = 52, SWIPE = 53, NARP = 54, MOBILE = 55, TLSP = 56,
            SKIP = 57, ICMPv6 = 58, IPv6FragmentHeader_IPv6ICMP = 58, IPv6_NoNxt = 59, IPv6_Opts = 60,
            AnyHostInternal = 61, CFTP = 62, AnyLocalNetwork = 63, SAT_EXPAK = 64, KRYPTOLAN = 65,
            RVD = 66, IPPC = 67, AnyDistributedFileSystem = 68, SAT_MON = 69, VISA = 70, IPCV = 71,
            CPNX = 72, CPHB = 73, WSN = 74, PVP = 75, BR_SAT_MON = 76, SUN_ND = 77, WB_MON = 78,
            WB_EXPAK = 79, ISO_IP = 80, VMTP = 81, SECURE_VMTP = 82, VINES = 83, TTP = 84, NSFNET_IGP = 85,
            DGP = 86, TCF = 87, EIGRP = 88, OSPF = 89, Sprite_RPC = 90, LARP = 91, MTP = 92, AX25 = 93,
            IPIP = 94, MICP = 95, SCC_SP = 96, ETHERIP = 97, ENCAP = 98, AnyPrivateEncryption = 99,
            GMTP = 100, IFMP = 101, PNNI = 102, PIM = 103, ARIS = 104, SCPS = 105, QNX = 106, AN = 107,
            IPComp = 108, SNP = 109, Compaq_Peer = 110, IPX_in_IP = 111, VRRP = 112, PGM = 113,
            AnyZeroHop = 114, L2TP = 115, DDX = 116, IATP = 117, STP = 118, SRP = 119, UTI = 120,
            SMP = 121, SM = 122, PTP = 123, ISIS = 124, FIRE = 125, CRTP = 126, CRUDP = 127,
            SSCOPMCE = 128, IPLT = 129, SPS = 130, PIPE = 131, SCTP = 132,
            StreamControlTransmissionProtocol = 132, FC = 133, RSVP_E2E_IGNORE = 134, MobilityHeader = 135,
            UDPLite = 136, MPLS_in_IP = 137, MANET = 138, HIP = 139, Shim6 = 140, WESP = 141, ROHC = 142,
            Ethernet = 143, AGGFRAG = 144, NSH = 145, Experimental1 = 253, Experimental2 = 254
        }

        public IPv4Packet(Frame parentFrame, int startIndex, int endIndex) : base(parentFrame, startIndex, endIndex)
        {
            Require(20);
            int headerLength = (Byte(0) & 0x0F) * 4;
            if (Byte(0) >> 4 != 4 || headerLength < 20) throw new System.IO.InvalidDataException("not IPv4");
            Require(headerLength);
            int totalLength = UInt16(2);
            // A total length of 0 (segmentation offload) means the captured length.
            if (totalLength >= headerLength) Limit(totalLength);
            HopLimit = Byte(8);
            NextRFC1700Protocol = (RFC1700Protocols)Byte(9);
            SourceIPAddress = new IPAddress(Bytes(12, 4));
            DestinationIPAddress = new IPAddress(Bytes(16, 4));
            PayloadStartIndex = startIndex + headerLength;
            // Only the first fragment starts with the next layer's header.
            PayloadType = (UInt16(6) & 0x1FFF) == 0 ? TypeOfProtocol(Byte(9)) : null;
        }

        public IPAddress SourceIPAddress { get; }
        public IPAddress DestinationIPAddress { get; }
        public RFC1700Protocols NextRFC1700Protocol { get; }
        public RFC1700Protocols Protocol => NextRFC1700Protocol;
        public byte HopLimit { get; }

        internal static Type TypeOfProtocol(byte protocol)
        {
            switch (protocol)
            {
                case 1: case 58: return typeof(IcmpPacket);
                case 6: return typeof(TcpPacket);
                case 17: return typeof(UdpPacket);
                case 132: return typeof(SctpPacket);
                default: return null;
            }
        }
    }

    public class IPv6Packet : AbstractPacket, IIPPacket
    {
        public IPv6Packet(Frame parentFrame, int startIndex, int endIndex) : base(parentFrame, startIndex, endIndex)
        {
            Require(40);
            if (Byte(0) >> 4 != 6) throw new System.IO.InvalidDataException("not IPv6");
            int payloadLength = UInt16(4);
            // A payload length of 0 (jumbogram or segmentation offload) means the captured length.
            if (payloadLength > 0) Limit(40 + payloadLength);
            HopLimit = Byte(7);
            SourceIPAddress = new IPAddress(Bytes(8, 16));
            DestinationIPAddress = new IPAddress(Bytes(24, 16));
            byte next = Byte(6);
            int offset = 40;
            bool laterFragment = false;
            // Extension headers: hop-by-hop options, routing, destination options, fragment, AH.
            while (next == 0 || next == 43 || next == 60 || next == 44 || next == 51)
            {
                Require(offset + 8);
                int length = next == 44 ? 8 : next == 51 ? (Byte(offset + 1) + 2) * 4 : (Byte(offset + 1) + 1) * 8;
                if (next == 44) laterFragment = (UInt16(offset + 2) & 0xFFF8) != 0;
                Require(offset + length);
                next = Byte(offset);
                offset += length;
            }
            NextRFC1700Protocol = (IPv4Packet.RFC1700Protocols)next;
            PayloadStartIndex = startIndex + offset;
            PayloadType = laterFragment ? null : IPv4Packet.TypeOfProtocol(next);
        }

        public IPAddress SourceIPAddress { get; }
        public IPAddress DestinationIPAddress { get; }
        public IPv4Packet.RFC1700Protocols NextRFC1700Protocol { get; }
        public IPv4Packet.RFC1700Protocols Protocol => NextRFC1700Protocol;
        public byte HopLimit { get; }
    }
}
