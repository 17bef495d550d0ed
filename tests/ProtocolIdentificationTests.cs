using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using Xunit;

public class ProtocolIdentificationTests
{
    static List<IIndexSource> IndexSources() => new List<IIndexSource> {
        new BigEndianReader(), new BitCountHistogram(), new BitIndexSource(), new BitLengthCodec(4), new BitMaskSource(), new BitmaskCodec(),
        new BlockIndexer(), new BoundedScanStrategy(), new BucketWalker(), new ByteDecoder(), new ByteHistogramSequence(), new ByteLogSlicer(),
        new CandidateMatcher(), new ChannelSequence(), new ChecksumFilter(), new ChunkIndexSource(), new ChunkedDecoder(), new DelayedScanGenerator(),
        new DirectionalHasher(), new DirectionalOffsets(), new EmptySequenceSource(), new FlowReader(), new FrequencyCounter(), new HashIndexer(),
        new HashWindowSource(), new HistogramUpdater(), new IndexedTable(), new KeyedBytesIndexer(), new LinearTimeSlicer(), new MaskSequence(),
        new NullDecoder(), new PairIndexer(), new PortPairSegmenter(), new SequenceIndexer(), new ServerClientIndexer(), new TableIndexSource(1),
        new BitPatternTable(), new NibbleSequence() };

    // Built as FlowClassifier builds a flow's profile: client and server packets take turns.
    static ConnectionInfo Profile(string name, ConnectionInfo.TransportProtocol transport, params byte[][] payloads)
    {
        List<IIndexSource> sources = IndexSources();
        ConnectionInfo profile = new ConnectionInfo(name, sources.Select(s => s.GetName()).ToList(), false);
        for (int i = 0; i < payloads.Length; i++)
            profile.AddObservation(payloads[i], 0, payloads[i].Length, i, i % 2 == 0 ? Codec.FlowDirection.ClientToServer : Codec.FlowDirection.ServerToClient, transport, sources);
        profile.Finish();
        return profile;
    }

    static byte[] Text(string s) => Encoding.ASCII.GetBytes(s);

    static byte[] Hex(string s) => Enumerable.Range(0, s.Length / 2).Select(i => Convert.ToByte(s.Substring(2 * i, 2), 16)).ToArray();

    static readonly byte[][] Dns = {
        Hex("abcd0100000100000000000003777777076578616d706c6503636f6d0000010001"),
        Hex("abcd8180000100010000000003777777076578616d706c6503636f6d0000010001c00c000100010000012c00045db8d822") };

    [Fact]
    public void HttpProfileIsCloserToHttpThanToDns()
    {
        ConnectionInfo http = Profile("http", ConnectionInfo.TransportProtocol.TCP,
            Text("GET /index.html HTTP/1.1\r\nHost: www.example.com\r\nUser-Agent: curl/7.64\r\nAccept: */*\r\n\r\n"),
            Text("HTTP/1.1 200 OK\r\nContent-Type: text/html\r\nContent-Length: 1256\r\nServer: nginx\r\n\r\n<html><head><title>Example</title></head>"));
        ConnectionInfo otherHttp = Profile("http", ConnectionInfo.TransportProtocol.TCP,
            Text("GET /images/logo.png HTTP/1.1\r\nHost: static.example.org\r\nAccept: image/png\r\nConnection: keep-alive\r\n\r\n"),
            Text("HTTP/1.1 404 Not Found\r\nContent-Type: text/html; charset=utf-8\r\nContent-Length: 162\r\n\r\n<html><body>Not found</body></html>"));
        ConnectionInfo dns = Profile("dns", ConnectionInfo.TransportProtocol.TCP, Dns);

        Assert.True(http.GetDivergence(otherHttp) < http.GetDivergence(dns));
    }

    /// <summary>
    /// The program hands each source a payload inside its frame, from the payload's offset and for
    /// its length; each source yields the same bins as for the payload alone.
    /// </summary>
    [Fact]
    public void SourcesReadThePayloadWithinItsFrame()
    {
        byte[][] payloads = { Text("USER anonymous\r\n"), Text("331 Password required\r\n"), Text("PASS guest\r\n") };
        List<IIndexSource> alone = IndexSources(), inFrame = IndexSources();
        for (int i = 0; i < payloads.Length; i++)
        {
            byte[] frame = Text("\n\n\n\n").Concat(payloads[i]).Concat(Text("\n\n\0\0\0\0")).ToArray();
            Codec.FlowDirection direction = i % 2 == 0 ? Codec.FlowDirection.ClientToServer : Codec.FlowDirection.ServerToClient;
            Assert.Empty(Enumerable.Range(0, alone.Count).Where(s => !alone[s].EnumerateIndices(payloads[i], 0, payloads[i].Length, DateTime.MinValue, direction, i)
                .SequenceEqual(inFrame[s].EnumerateIndices(frame, 4, payloads[i].Length, DateTime.MinValue, direction, i))).Select(s => alone[s].GetType().Name));
        }
        // The FTP data port detector reads each digit once and yields the number its digits make.
        byte[] passive = Text("227 Entering Passive Mode (10,0,0,1,4,1)\r\n");
        Assert.Equal(new[] { 227 }, new BucketWalker().EnumerateIndices(passive, 0, passive.Length, DateTime.MinValue, Codec.FlowDirection.ServerToClient, 1));
    }

    /// <summary>
    /// An analysis with identification on, as MainForm runs it: each flow's guess is the model of
    /// its kind, and only among the models of its transport.
    /// </summary>
    [Fact]
    public void AnalysisGuessesEachFlowFromTheModelsOfItsTransport()
    {
        // CachedSource keeps the first flow's index sources and models for the process; start anew.
        typeof(CachedSource).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        List<ConnectionInfo> models = new List<ConnectionInfo> {
            Profile("http", ConnectionInfo.TransportProtocol.TCP, Text("GET / HTTP/1.1\r\nHost: a.example\r\n\r\n"), Text("HTTP/1.1 200 OK\r\nContent-Length: 5\r\n\r\nhello")),
            Profile("dns", ConnectionInfo.TransportProtocol.UDP, Dns) };
        string path = new CaptureBuilder()
            .Add(0, "10.0.0.1", 40000, "10.0.0.2", 80, 0x18, 0, "GET /index.html HTTP/1.1\r\nHost: www.example.com\r\n\r\n")
            .Add(1, "10.0.0.2", 80, "10.0.0.1", 40000, 0x18, 0, "HTTP/1.1 404 Not Found\r\nContent-Length: 0\r\n\r\n")
            .Add(2, "10.0.0.1", 50000, "10.0.0.3", 53, null, 33)
            .Add(3, "10.0.0.3", 53, "10.0.0.1", 50000, null, 49)
            .Write();

        List<IFlowListener> flows;
        using (CaptureProgressForm form = new CaptureProgressForm(new AppDataPaths()))
            flows = form.RunCaptureInternal(FlowAnalysisTests.Analyzer(false, path), models, IndexSources(), true, false, null, out _, false, out _, false, TimeSpan.FromHours(2), TimeSpan.FromMinutes(1), -1);

        Assert.Equal(new[] { "10.0.0.1:40000 http", "10.0.0.1:50000 dns" },
            flows.Select(f => f.InitiatingEndPoint + " " + f.GetFrameSink().GetBestMatch().Item1).OrderBy(s => s));
    }
}
