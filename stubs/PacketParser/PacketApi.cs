// Replaces part of the outside library PacketParser that the program was built against. These
// are the abstract types of the packet API that FlowTranscriptForm.EnumeratePackets is written
// against; nothing in this library creates them (the program reads packets through Frame).
using System;
using System.Collections.Generic;

namespace PacketParser
{
    public interface IPacket
    {
        enum PacketType { Network, Transport, Application }

        DateTime DatePacketArrival { get; }
        IEnumerable<IPacket> GetChildPacketsPlusOwn(object filter);
    }

    public abstract class IPPacket : IPacket
    {
        public abstract DateTime DatePacketArrival { get; }
        public abstract IEnumerable<IPacket> GetChildPacketsPlusOwn(object filter);
        public abstract IpPacketTransportChild GetTPDUpacket(object filter);
        public abstract object GetFiveTuple(bool reverse);
    }

    public abstract class IpPacketTransportChild
    {
        public abstract object PayloadPacket { get; }
        public abstract int Length { get; }
    }
}
