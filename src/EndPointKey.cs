/*
 * Identifies an endpoint by an IPEndPoint, a second IP address and a protocol, usable as a hash or
 * sorted key. Equality and hash use all three parts, and a key also compares equal to a matching
 * three-item Tuple.
 */
using System;
using System.Net;

public sealed class EndPointKey : IEquatable<Tuple<IPEndPoint, IPAddress, PacketParser.Packets.IPv4Packet.RFC1700Protocols>>, IComparable<EndPointKey>
{
    IPEndPoint endPoint;
    System.Net.IPAddress address;
    PacketParser.Packets.IPv4Packet.RFC1700Protocols protocol;

    public EndPointKey(IPEndPoint pEndPoint, IPAddress pipAddress, PacketParser.Packets.IPv4Packet.RFC1700Protocols pfiveTupleProtocol)
    {
        endPoint = pEndPoint;
        address = pipAddress;
        protocol = pfiveTupleProtocol;
    }

    public IPEndPoint GetEndPoint()
    {
        return endPoint;
    }

    public System.Net.IPAddress GetAddress()
    {
        return address;
    }

    public PacketParser.Packets.IPv4Packet.RFC1700Protocols GetProtocol()
    {
        return protocol;
    }

    public bool Equals(Tuple<IPEndPoint, IPAddress, PacketParser.Packets.IPv4Packet.RFC1700Protocols> p)
    {
        return MatchesParts(p.Item1, p.Item2, p.Item3);
    }

    public bool MatchesKey(EndPointKey p)
    {
        return MatchesParts(p.endPoint, p.address, p.protocol);
    }

    public bool MatchesParts(IPEndPoint pEndPoint, System.Net.IPAddress pipAddress, PacketParser.Packets.IPv4Packet.RFC1700Protocols pfiveTupleProtocol)
    {
        // Each part is compared with its own Equals, so keys built from distinct but equal
        // IPEndPoint objects still match.
        return endPoint.Equals(pEndPoint) && address.Equals(pipAddress) && protocol.Equals(pfiveTupleProtocol);
    }

    public override bool Equals(object p)
    {
        if (p is EndPointKey)
        {
            return MatchesKey((EndPointKey)p);
        }
        if (p is Tuple<IPEndPoint, System.Net.IPAddress, PacketParser.Packets.IPv4Packet.RFC1700Protocols>)
        {
            return Equals((Tuple<IPEndPoint, IPAddress, PacketParser.Packets.IPv4Packet.RFC1700Protocols>)p);
        }
        // Anything other than a key or matching tuple goes to object.Equals; since p cannot be
        // this instance here, the result is false.
        return base.Equals(p);
    }

    public override int GetHashCode()
    {
        // Keys that match on all three parts get equal hashes because each part's hash is equal.
        return endPoint.GetHashCode() ^ address.GetHashCode() ^ protocol.GetHashCode();
    }

    /// <summary>
    /// Orders by endpoint address, then port, then protocol, and the second address only breaks
    /// ties; when CompareAddresses gives 0 for the endpoint addresses, port 80 sorts before port
    /// 443 whatever the other parts are.
    /// </summary>
    public int CompareTo(EndPointKey p)
    {
        if (NetworkExtensions.CompareAddresses(this.endPoint.Address, p.endPoint.Address) != 0)
        {
            return NetworkExtensions.CompareAddresses(this.endPoint.Address, p.endPoint.Address);
        }
        if (this.endPoint.Port.CompareTo(p.endPoint.Port) != 0)
        {
            return this.endPoint.Port.CompareTo(p.endPoint.Port);
        }
        if (protocol.CompareTo((object)p.protocol) != 0)
        {
            return protocol.CompareTo((object)p.protocol);
        }
        return NetworkExtensions.CompareAddresses(address, p.address);
    }
}
