using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Xunit;

public class FlowAnalysisTests
{
    private const string A = "10.0.0.1", B = "10.0.0.2", C = "10.0.0.3";
    private const byte Syn = 0x02, SynAck = 0x12, Ack = 0x10, PshAck = 0x18;

    /// <summary>
    /// A TCP flow with its handshake and payload both ways, a UDP flow, and a TCP flow whose SYN
    /// was not captured, among three hosts.
    /// </summary>
    private static CaptureBuilder ThreeFlows() => new CaptureBuilder()
        .Add(0, A, 40000, B, 80, Syn, 0)
        .Add(1, B, 80, A, 40000, SynAck, 0)
        .Add(2, A, 40000, B, 80, Ack, 0)
        .Add(3, A, 40000, B, 80, PshAck, 10)
        .Add(4, B, 80, A, 40000, PshAck, 20)
        .Add(5, A, 50000, C, 53, null, 12)
        .Add(6, C, 53, A, 50000, null, 30)
        .Add(7, C, 42000, B, 443, PshAck, 5)
        .Add(8, B, 443, C, 42000, PshAck, 7);

    [Fact]
    public void AnalysisGivesFlowsHostsAndServices()
    {
        List<IFlowListener> flows = Analyze(Analyzer(false, ThreeFlows().Write()), -1, out List<HostStatistics> hosts, out ICollection<FlowRoundTripTracker> services);

        // client, server, frames, client and server payload bytes, start and end
        Assert.Equal(new[] { $"{A}:40000 {B}:80 5 10 20 0 4", $"{A}:50000 {C}:53 2 12 30 5 6", $"{C}:42000 {B}:443 2 5 7 7 8" }, flows.Select(Describe).OrderBy(s => s));
        // first and last seen sending, bytes sent and received
        Assert.Equal(new[] { $"{A} 0 5 22 50", $"{B} 1 8 27 15", $"{C} 6 7 35 19" },
            hosts.Select(h => $"{h.GetAddress()} {Seconds(h.GetFirstSeen())} {Seconds(h.GetLastSeen())} {h.GetBytesOut()} {h.GetBytesIn()}").OrderBy(s => s));
        Assert.Equal(new ushort[] { 80 }, hosts.Single(h => h.GetAddressText() == B).EnumerateTcpSourcePorts());
        Assert.Empty(hosts.Single(h => h.GetAddressText() == A).EnumerateTcpSourcePorts());
        // server end point, client, transport, flows, and payload bytes of server and client
        Assert.Equal(new[] { $"{B}:443 {C} 6 1 7 5", $"{B}:80 {A} 6 1 20 10", $"{C}:53 {A} 17 1 30 12" },
            services.Select(s => $"{s.GetFlowKey().GetEndPoint()} {s.GetFlowKey().GetAddress()} {(int)s.GetFlowKey().GetProtocol()} {s.GetFlows().Count} {s.GetServerBytes()} {s.GetClientBytes()}").OrderBy(s => s));

        // A limit of four packets stops within the first flow.
        Assert.Equal(new[] { $"{A}:40000 {B}:80 4 10 0 0 3" }, Analyze(Analyzer(false, ThreeFlows().Write()), 4, out hosts, out services).Select(Describe));
    }

    /// <summary>
    /// A host without a range entry is shown by its network; for IPv6 that is its /64.
    /// </summary>
    [Fact]
    public void HostWithoutARangeEntryIsShownByItsNetwork()
    {
        Assert.Equal("2001:db8:0:1::/64", new HostStatistics(System.Net.IPAddress.Parse("2001:db8:0:1:a:b:c:d")).GetSubnetNotation());
    }

    /// <summary>
    /// A flow idle for longer than its timeout ends, and a later packet of its five-tuple starts a
    /// flow listed apart: TCP flows wait for the TCP timeout, closing TCP flows for 10 seconds and
    /// others for the other timeout.
    /// </summary>
    [Fact]
    public void FlowsIdleLongerThanTheirTimeoutAreListedApart()
    {
        string path = new CaptureBuilder()
            .Add(0, A, 50000, C, 53, null, 12)
            .Add(0.5, A, 40000, B, 80, PshAck, 10)
            .Add(1, C, 53, A, 50000, null, 30)
            .Add(2, C, 43000, B, 22, PshAck, 5)
            .Add(3, C, 43000, B, 22, 0x11, 0)
            .Add(20, C, 43000, B, 22, PshAck, 5)
            .Add(100, A, 50000, C, 53, null, 12)
            .Add(100.5, A, 40000, B, 80, PshAck, 10)
            .Write();

        Assert.Equal(new[] { $"{A}:40000 {B}:80 2 20 0 0.5 100.5", $"{A}:50000 {C}:53 1 12 0 100 100", $"{A}:50000 {C}:53 2 12 30 0 1",
            $"{C}:43000 {B}:22 1 5 0 20 20", $"{C}:43000 {B}:22 2 5 0 2 3" },
            Analyze(Analyzer(false, path), -1, out _, out _).Select(Describe).OrderBy(s => s));
    }

    /// <summary>
    /// The packets of two files are merged in time order, so a handshake split between them gives
    /// its round trip; a frame found in both files at the same time marks the two as a pair.
    /// </summary>
    [Fact]
    public void TwoFilesAreMergedInTimeOrderAndTheirSharedFrameFound()
    {
        string first = new CaptureBuilder().Add(0, A, 40000, B, 80, Syn, 0).Add(3, A, 40000, B, 80, PshAck, 10).Write();
        string second = new CaptureBuilder().Add(1, B, 80, A, 40000, SynAck, 0).Add(2, A, 40000, B, 80, Ack, 0).Add(3, A, 40000, B, 80, PshAck, 10).Write();
        FlowAnalyzer analyzer = Analyzer(true, first, second);

        IFlowListener flow = Assert.Single(Analyze(analyzer, -1, out _, out _));
        Assert.Equal(TimeSpan.FromSeconds(2), flow.InitialRoundTripTime);
        Assert.Equal(5, flow.GetFrameCount());
        Tuple<CaptureFile, CaptureFile> pair = Assert.Single(analyzer.GetDuplicateFiles());
        Assert.Equal(new[] { first, second }, new[] { pair.Item1, pair.Item2 }.Select(file => file.GetFile().FullName));
    }

    /// <summary>
    /// With a flow filter keeping only UDP, the later file has no packet left; the earlier file's
    /// DNS error share (one NXDOMAIN answer to A, no other answer) is still given.
    /// </summary>
    [Fact]
    public void ALaterFileFilteredToNothingKeepsTheDnsErrorShare()
    {
        string dns = new CaptureBuilder().Add(0, C, 53, A, 50000, null, 0, "\u0000\u0001\u0081\u0083\0\0\0\0\0\0\0\0").Write();
        string tcp = new CaptureBuilder().Add(1, A, 40000, B, 80, PshAck, 10).Write();
        FlowAnalyzer analyzer = new FlowAnalyzer(new[] { dns, tcp }.Select((path, i) => CaptureFile.OpenFile(path, i + 1, null)).ToList(), new FlowFilter(FlowFilter.Parse("udp")), true, false);

        Assert.Single(Analyze(analyzer, -1, out _, out _));
        Assert.Equal(new[] { new KeyValuePair<IPAddress, double>(IPAddress.Parse(A), 1) }, analyzer.GetDnsErrorShares());
    }

    /// <summary>
    /// A packet limit reached in the first file releases the second, whose reader would otherwise
    /// keep it open while waiting for room for its many packets.
    /// </summary>
    [Fact]
    public void ALimitReachedInOneFileReleasesTheOthers()
    {
        CaptureBuilder many = new CaptureBuilder();
        for (int i = 0; i < 8000; i++) many.Add(1 + i / 1000.0, A, 40000, B, 80, PshAck, 1);
        string path = many.Write();
        Analyze(Analyzer(false, new CaptureBuilder().Add(0, A, 50000, C, 53, null, 12).Write(), path), 1, out _, out _);

        for (DateTime end = DateTime.Now.AddSeconds(3); ; Thread.Sleep(50))
            try { using (new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None)) break; }
            catch (IOException) when (DateTime.Now < end) { }
    }

    /// <summary>Runs the analysis as MainForm.AnalyzeFiles does, with hosts and services on.</summary>
    internal static List<IFlowListener> Analyze(FlowAnalyzer analyzer, long limit, out List<HostStatistics> hosts, out ICollection<FlowRoundTripTracker> services)
    {
        using (CaptureProgressForm form = new CaptureProgressForm(new AppDataPaths()))
        {
            List<IFlowListener> flows = form.RunCaptureInternal(analyzer, new List<ConnectionInfo>(), new List<IIndexSource>(), false, false, null, out IEnumerable<HostStatistics> hostStatistics, true, out services, true, TimeSpan.FromHours(2), TimeSpan.FromMinutes(1), limit);
            hosts = hostStatistics.ToList();
            return flows;
        }
    }

    internal static FlowAnalyzer Analyzer(bool detectDuplicates, params string[] paths) =>
        new FlowAnalyzer(paths.Select((path, i) => CaptureFile.OpenFile(path, i + 1, null)).ToList(), null, false, detectDuplicates);

    private static string Describe(IFlowListener flow) =>
        $"{flow.InitiatingEndPoint} {flow.GetFlow().ProbableServerEndPoint} {flow.GetFrameCount()} {flow.ApplicationLayerDataBytesClient} {flow.ApplicationLayerDataBytesServer} {Seconds(flow.GetStartTime())} {Seconds(flow.GetEndTime())}";

    private static string Seconds(DateTime time) => (time - CaptureBuilder.Start).TotalSeconds.ToString(CultureInfo.InvariantCulture);
}
