/*
 * Parses filter expressions with FlowFilter.Parse and checks which of two fixed five-tuples each
 * resulting FlowFilter keeps, then checks that IsValidFilter accepts a well-formed expression and
 * rejects unbalanced parentheses, a host that is not an address and two terms with no operator
 * between them.
 */
using System.Net;
using FlowUtils;
using PacketParser.Packets;
using Xunit;

public class FlowFilterTests
{
    private static readonly FiveTuple Tcp = new FiveTuple(new IPEndPoint(IPAddress.Parse("10.0.0.1"), 1234),
        new IPEndPoint(IPAddress.Parse("10.0.0.2"), 80), IPv4Packet.RFC1700Protocols.TransmissionControlProtocol);

    private static readonly FiveTuple Udp = new FiveTuple(new IPEndPoint(IPAddress.Parse("10.0.0.3"), 53),
        new IPEndPoint(IPAddress.Parse("10.0.0.1"), 5000), IPv4Packet.RFC1700Protocols.UserDatagramProtocol);

    [Theory]
    [InlineData("", true, true)]
    [InlineData("host 10.0.0.2", true, false)]
    [InlineData("10.0.0.3", false, true)]
    [InlineData("port 80", true, false)]
    [InlineData("UDP", false, true)]
    [InlineData("udp and port 53", false, true)]
    [InlineData("!udp && port 80", true, false)]
    [InlineData("udp || port 80", true, true)]
    [InlineData("port 53 or port 80 and tcp", true, true)]
    [InlineData("(port 53 or port 80) and tcp", true, false)]
    [InlineData("not (udp and port 53)", true, false)]
    public void ParsedFilterKeepsOnlyMatchingFlows(string expression, bool keepsTcp, bool keepsUdp)
    {
        FlowFilter filter = new FlowFilter(FlowFilter.Parse(expression));
        // "port 53 or port 80 and tcp" keeps both, so "and" binds tighter than "or": UDP passes on
        // port 53 alone, while the parenthesised form requires tcp and drops it.
        Assert.Equal(new[] { keepsTcp, keepsUdp }, new[] { filter.ContainsItem(Tcp), filter.ContainsItem(Udp) });
    }

    [Theory]
    [InlineData("tcp and not (port 80 or host 10.0.0.1)", true)]
    [InlineData("(tcp", false)]
    [InlineData(") tcp (", false)]
    [InlineData("host nowhere", false)]
    [InlineData("tcp not udp", false)]
    public void IsValidFilterRejectsMalformedExpressions(string expression, bool valid)
    {
        Assert.Equal(valid, FlowFilter.IsValidFilter(expression));
    }
}
