// Replaces part of the outside library PacketParser that the program was built against: a small
// working replacement written from the program's calls.
using System;
using System.IO;
using PacketParser.Utils;

namespace PacketParser.Packets
{
    /// <summary>
    /// One parsed layer of a frame: the bytes from PacketStartIndex up to PacketEndIndex
    /// (exclusive) of the frame's data. A layer names the type of the layer it carries; Frame
    /// parses that one next.
    /// </summary>
    public abstract class AbstractPacket
    {
        protected AbstractPacket(Frame parentFrame, int startIndex, int endIndex)
        {
            ParentFrame = parentFrame;
            PacketStartIndex = startIndex;
            PacketEndIndex = Math.Min(endIndex, parentFrame.Data.Length);
            PayloadStartIndex = PacketEndIndex;
        }

        internal Frame ParentFrame { get; }
        public int PacketStartIndex { get; }
        public int PacketEndIndex { get; private set; }

        /// <summary>Where the carried layer starts; it ends at PacketEndIndex.</summary>
        internal int PayloadStartIndex { get; set; }

        /// <summary>Type of the carried layer, or null when it is not parsed (kept as raw bytes).</summary>
        internal Type PayloadType { get; set; }

        /// <summary>Throws when the layer holds fewer than the given number of bytes.</summary>
        protected void Require(int length)
        {
            if (length < 0 || PacketStartIndex + length > PacketEndIndex)
                throw new InvalidDataException(GetType().Name + " needs " + length + " bytes");
        }

        /// <summary>Ends the layer at the length its header declares, if that is shorter.</summary>
        protected void Limit(int declaredLength)
        {
            if (PacketStartIndex + declaredLength < PacketEndIndex) PacketEndIndex = PacketStartIndex + declaredLength;
        }

        protected byte Byte(int offset) => ParentFrame.Data[PacketStartIndex + offset];
        protected ushort UInt16(int offset) => ByteConverter.ToUInt16(ParentFrame.Data, PacketStartIndex + offset, false);
        protected uint UInt32(int offset) => ByteConverter.ToUInt32(ParentFrame.Data, PacketStartIndex + offset, 4, false);

        protected byte[] Bytes(int offset, int length)
        {
            byte[] bytes = new byte[length];
            Array.Copy(ParentFrame.Data, PacketStartIndex + offset, bytes, 0, length);
            return bytes;
        }
    }

    /// <summary>Bytes that no parser here understands, or that could not be parsed.</summary>
    public class RawPacket : AbstractPacket
    {
        public RawPacket(Frame parentFrame, int startIndex, int endIndex) : base(parentFrame, startIndex, endIndex)
        {
        }
    }

    /// <summary>Ethernet II header; 802.1Q tags follow as VlanTagPacket layers.</summary>
    public class EthernetPacket : AbstractPacket
    {
        public EthernetPacket(Frame parentFrame, int startIndex, int endIndex) : base(parentFrame, startIndex, endIndex)
        {
            Require(14);
            PayloadStartIndex = startIndex + 14;
            PayloadType = TypeOfEtherType(UInt16(12));
        }

        internal static Type TypeOfEtherType(ushort etherType)
        {
            switch (etherType)
            {
                case 0x0800: return typeof(IPv4Packet);
                case 0x86DD: return typeof(IPv6Packet);
                case 0x8100: case 0x88A8: case 0x9100: return typeof(VlanTagPacket);
                default: return null;
            }
        }
    }

    /// <summary>An 802.1Q (or 802.1ad) VLAN tag: VLAN id and the EtherType of what follows.</summary>
    public class VlanTagPacket : AbstractPacket
    {
        public VlanTagPacket(Frame parentFrame, int startIndex, int endIndex) : base(parentFrame, startIndex, endIndex)
        {
            Require(4);
            VlanId = (ushort)(UInt16(0) & 0x0FFF);
            PayloadStartIndex = startIndex + 4;
            PayloadType = EthernetPacket.TypeOfEtherType(UInt16(2));
        }

        public ushort VlanId { get; }
    }
}
