using System.Collections.Generic;
using System.Linq;
using System.Text;
using Xunit;

public class ProtocolIdentificationTests
{
    static List<IIndexSource> IndexSources() => new List<IIndexSource> {
        new BigEndianReader(), new BitCountHistogram(), new BitIndexSource(), new BitLengthCodec(4), new BitMaskSource(), new BitmaskCodec(),
        new BlockIndexer(), new BoundedScanStrategy(), new BucketWalker(), new ByteDecoder(), new ByteHistogramSequence(), new ByteLogSlicer(),
        new CandidateMatcher(), new ChannelSequence(), new ChecksumFilter(), new ChunkIndexSource2(), new ChunkedDecoder(), new DelayedScanGenerator(),
        new DirectionalHasher(), new DirectionalOffsets(), new EmptySequenceSource(), new FlowReader(), new FrequencyCounter(), new HashIndexer(),
        new HashWindowSource(), new HistogramUpdater(), new IndexedTable(), new KeyedBytesIndexer(), new LinearTimeSlicer(), new MaskSequence(),
        new NullDecoder(), new PairIndexer(), new PortPairSegmenter(), new SequenceIndexer(), new ServerClientIndexer(), new TableIndexSource(1),
        new BitPatternTable(), new NibbleSequence() };

    // Built as FlowClassifier builds a flow's profile: client and server packets take turns.
    static ConnectionInfo Profile(ConnectionInfo.TransportProtocol transport, params byte[][] payloads)
    {
        List<IIndexSource> sources = IndexSources();
        ConnectionInfo profile = new ConnectionInfo("flow", sources.Select(s => s.GetName()).ToList(), false);
        for (int i = 0; i < payloads.Length; i++)
            profile.AddObservation(payloads[i], 0, payloads[i].Length, i, i % 2 == 0 ? Codec.FlowDirection.ClientToServer : Codec.FlowDirection.ServerToClient, transport, sources);
        profile.Finish();
        return profile;
    }

    static byte[] Text(string s) => Encoding.ASCII.GetBytes(s);

    static byte[] Hex(string s) => Enumerable.Range(0, s.Length / 2).Select(i => System.Convert.ToByte(s.Substring(2 * i, 2), 16)).ToArray();

    static readonly byte[][] Dns = {
        Hex("abcd0100000100000000000003777777076578616d706c6503636f6d0000010001"),
        Hex("abcd8180000100010000000003777777076578616d706c6503636f6d0000010001c00c000100010000012c00045db8d822") };

    [Fact]
    public void HttpProfileIsCloserToHttpThanToDns()
    {
        ConnectionInfo http = Profile(ConnectionInfo.TransportProtocol.TCP,
            Text("GET /index.html HTTP/1.1\r\nHost: www.example.com\r\nUser-Agent: curl/7.64\r\nAccept: */*\r\n\r\n"),
            Text("HTTP/1.1 200 OK\r\nContent-Type: text/html\r\nContent-Length: 1256\r\nServer: nginx\r\n\r\n<html><head><title>Example</title></head>"));
        ConnectionInfo otherHttp = Profile(ConnectionInfo.TransportProtocol.TCP,
            Text("GET /images/logo.png HTTP/1.1\r\nHost: static.example.org\r\nAccept: image/png\r\nConnection: keep-alive\r\n\r\n"),
            Text("HTTP/1.1 404 Not Found\r\nContent-Type: text/html; charset=utf-8\r\nContent-Length: 162\r\n\r\n<html><body>Not found</body></html>"));
        ConnectionInfo dns = Profile(ConnectionInfo.TransportProtocol.TCP, Dns);

        Assert.True(http.GetDivergence(otherHttp) < http.GetDivergence(dns));
    }

    [Fact]
    public void ModelOfAnotherTransportNeverMatches()
    {
        ConnectionInfo udpModel = Profile(ConnectionInfo.TransportProtocol.UDP, Dns);
        Assert.Equal(double.MaxValue, Profile(ConnectionInfo.TransportProtocol.TCP, Dns).GetDivergence(udpModel));
        Assert.True(Profile(ConnectionInfo.TransportProtocol.UDP, Dns).GetDivergence(udpModel) < 0.001);
    }
}
