using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using FlowUtils;
using PacketParser.Packets;
using Xunit;

public class CaptureReadingTests
{
    private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
    internal static readonly byte[] TcpFrame = Frame(6, 1234, 80, 5, 0);
    private static readonly byte[] UdpFrame = Frame(17, 5000, 9999, 3, 17); // padded to 60 bytes
    private static readonly FiveTuple TcpTuple = Tuple("10.0.0.1", 1234, "10.0.0.2", 80, IPv4Packet.RFC1700Protocols.TCP);
    private static readonly FiveTuple UdpTuple = Tuple("10.0.0.1", 5000, "10.0.0.2", 9999, IPv4Packet.RFC1700Protocols.UDP);
    private static readonly long[] Micros = { 1700000000123456L, 1700000001000001L, 1700000002500000L };

    [Theory]
    [InlineData("pcap")]
    [InlineData("pcapng")]
    [InlineData("gz")]
    public void OpensCaptureAndReadsPacketRecords(string format)
    {
        byte[][] frames = { TcpFrame, UdpFrame };
        byte[] data = format == "pcapng" ? PcapNg(false, frames) : Pcap(true, frames);
        if (format == "gz")
        {
            MemoryStream compressed = new MemoryStream();
            using (GZipStream gzip = new GZipStream(compressed, CompressionMode.Compress)) gzip.Write(data, 0, data.Length);
            data = compressed.ToArray();
        }
        List<PacketRecord> records = Read(Write(data, format), null);

        Assert.Equal(new[] { TcpTuple, UdpTuple }, records.Select(r => r.FiveTuple));
        Assert.Equal(new[] { Time(Micros[0]), Time(Micros[1]) }, records.Select(r => r.GetTimestamp()));
        Assert.Equal(new[] { 5, 3 }, records.Select(r => r.ByteCount));
        Assert.Equal("HELLO", System.Text.Encoding.ASCII.GetString(records[0].GetFrame().Data, records[0].GetPayloadOffset(), 5));
        Assert.Null(CaptureFile.OpenFile(Write(new byte[0], "pcap"), 0, null));
    }

    /// <summary>
    /// The middle record is corrupt (pcap: captured length far above the limit; pcapng: unknown
    /// interface): it is skipped up to the next record, the skipped bytes are noted, and the last
    /// record follows with the next frame number. Both byte orders read alike.
    /// </summary>
    [Theory]
    [InlineData("pcap", true)]
    [InlineData("pcap", false)]
    [InlineData("pcapng", true)]
    [InlineData("pcapng", false)]
    public void SkipsAndNotesCorruptRecord(string format, bool littleEndian)
    {
        byte[][] frames = { TcpFrame, UdpFrame, TcpFrame };
        byte[] data = format == "pcap" ? Pcap(littleEndian, frames) : PcapNg(littleEndian, frames);
        int secondStart = format == "pcap" ? 24 + 16 + TcpFrame.Length : 28 + 32 + 32 + Pad(TcpFrame.Length);
        int secondLength = format == "pcap" ? 16 + UdpFrame.Length : 32 + Pad(UdpFrame.Length);
        (format == "pcap" ? new byte[] { 0x7F, 0x7F, 0x7F, 0x7F } : Word(5, littleEndian).ToArray()).CopyTo(data, secondStart + 8);
        string path = Write(data, format);
        CaptureFile file = CaptureFile.OpenFile(path, 0, null);
        List<PacketRecord> records = Read(path, file);

        Assert.Equal(new[] { TcpTuple, TcpTuple }, records.Select(r => r.FiveTuple));
        Assert.Equal(new[] { Time(Micros[0]), Time(Micros[2]) }, records.Select(r => r.GetTimestamp()));
        Assert.Equal(new long[] { 1, 2 }, records.Select(r => r.GetFrame().FrameNumber));
        Assert.Equal(new[] { new KeyValuePair<long, long>(secondStart, secondLength) }, file.GetSkippedRanges());
    }

    /// <summary>
    /// Obsolete (2) and simple (3) packet blocks are read beside enhanced ones (6): the obsolete
    /// block's 2-byte interface index is followed by a drops count of 1, and the simple block has
    /// no timestamp.
    /// </summary>
    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void ReadsObsoleteAndSimplePacketBlocks(bool littleEndian)
    {
        List<PacketRecord> records = Read(Write(PcapNg(littleEndian, new[] { TcpFrame, UdpFrame, TcpFrame }, 2, 3, 6), "pcapng"), null);

        Assert.Equal(new[] { TcpTuple, UdpTuple, TcpTuple }, records.Select(r => r.FiveTuple));
        Assert.Equal(new[] { Time(Micros[0]), Epoch, Time(Micros[2]) }, records.Select(r => r.GetTimestamp()));
    }

    /// <summary>
    /// A section ending in an interface statistics block, then a second section in the other byte
    /// order: the next pass over the same file reads on into the second section, already recorded.
    /// </summary>
    [Fact]
    public void ReadsASecondSectionAgainOnTheNextPass()
    {
        byte[] statistics = new long[] { 5, 24, 0, 0, 0, 24 }.SelectMany(value => Word(value, true)).ToArray();
        CaptureFile file = CaptureFile.OpenFile(Write(PcapNg(true, new[] { TcpFrame }).Concat(statistics).Concat(PcapNg(false, new[] { UdpFrame })).ToArray(), "pcapng"), 0, null);

        Assert.Equal(new[] { TcpTuple, UdpTuple }, Read(null, file).Select(r => r.FiveTuple));
        Assert.Equal(new[] { TcpTuple, UdpTuple }, Read(null, file).Select(r => r.FiveTuple));
    }

    private static List<PacketRecord> Read(string path, CaptureFile file)
    {
        using (PacketPipeline pipeline = new PacketPipeline(file ?? CaptureFile.OpenFile(path, 0, null), null, false))
            return pipeline.Frames().ToList();
    }

    private static string Write(byte[] data, string extension)
    {
        string path = Path.Combine(Path.GetTempPath(), "capture-" + Guid.NewGuid().ToString("N") + "." + extension);
        File.WriteAllBytes(path, data);
        return path;
    }

    private static DateTime Time(long micros) => Epoch.AddTicks(micros * 10);

    private static FiveTuple Tuple(string a, int aPort, string b, int bPort, IPv4Packet.RFC1700Protocols protocol) =>
        new FiveTuple(new IPEndPoint(IPAddress.Parse(a), aPort), new IPEndPoint(IPAddress.Parse(b), bPort), protocol);

    private static int Pad(int length) => (length + 3) / 4 * 4;

    /// <summary>Ethernet, IPv4 10.0.0.1 -> 10.0.0.2, then a TCP or UDP header and payload.</summary>
    private static byte[] Frame(byte protocol, int sourcePort, int destinationPort, int payloadLength, int padding)
    {
        int transportLength = protocol == 6 ? 20 : 8;
        List<byte> b = new List<byte> { 0, 1, 2, 3, 4, 5, 0, 1, 2, 3, 4, 6, 8, 0 };
        b.AddRange(new byte[] { 0x45, 0 }.Concat(Be(20 + transportLength + payloadLength, 2)).Concat(new byte[] { 0, 1, 0, 0, 64, protocol, 0, 0, 10, 0, 0, 1, 10, 0, 0, 2 }));
        b.AddRange(Be(sourcePort, 2).Concat(Be(destinationPort, 2)));
        b.AddRange(protocol == 6 ? new byte[] { 0, 0, 0, 1, 0, 0, 0, 0, 0x50, 0x18, 0x10, 0, 0, 0, 0, 0 } : Be(8 + payloadLength, 2).Concat(new byte[] { 0, 0 }));
        b.AddRange(System.Text.Encoding.ASCII.GetBytes("HELLO").Take(payloadLength));
        b.AddRange(new byte[padding]);
        return b.ToArray();
    }

    private static IEnumerable<byte> Be(long value, int length) => Enumerable.Range(0, length).Select(i => (byte)(value >> (8 * (length - 1 - i))));

    private static IEnumerable<byte> Word(long value, bool littleEndian) => littleEndian ? Be(value, 4).Reverse() : Be(value, 4);

    private static byte[] Pcap(bool littleEndian, byte[][] frames)
    {
        List<byte> b = new List<byte>();
        b.AddRange(Word(0xA1B2C3D4, littleEndian));
        b.AddRange(littleEndian ? new byte[] { 2, 0, 4, 0 } : new byte[] { 0, 2, 0, 4 });
        foreach (long value in new long[] { 0, 0, 65535, 1 }) b.AddRange(Word(value, littleEndian));
        for (int i = 0; i < frames.Length; i++)
        {
            foreach (long value in new[] { Micros[i] / 1000000, Micros[i] % 1000000, frames[i].Length, frames[i].Length }) b.AddRange(Word(value, littleEndian));
            b.AddRange(frames[i]);
        }
        return b.ToArray();
    }

    /// <summary>
    /// One section, one Ethernet interface with if_tsresol 9 (nanoseconds), one packet block per
    /// frame: enhanced unless other block types are given.
    /// </summary>
    internal static byte[] PcapNg(bool littleEndian, byte[][] frames, params long[] types)
    {
        List<byte> b = new List<byte>();
        foreach (long value in new long[] { 0x0A0D0D0A, 28, 0x1A2B3C4D }) b.AddRange(Word(value, littleEndian));
        b.AddRange(littleEndian ? new byte[] { 1, 0, 0, 0 } : new byte[] { 0, 1, 0, 0 });
        b.AddRange(Enumerable.Repeat((byte)0xFF, 8).Concat(Word(28, littleEndian)));
        foreach (long value in new long[] { 1, 32 }) b.AddRange(Word(value, littleEndian));
        b.AddRange(littleEndian ? new byte[] { 1, 0, 0, 0, 0, 0, 4, 0, 9, 0, 1, 0 } : new byte[] { 0, 1, 0, 0, 0, 4, 0, 0, 0, 9, 0, 1 });
        b.AddRange(new byte[] { 9, 0, 0, 0, 0, 0, 0, 0 }.Concat(Word(32, littleEndian)));
        for (int i = 0; i < frames.Length; i++)
        {
            long nanos = Micros[i] * 1000 + 89;
            long type = types.Length > 0 ? types[i] : 6, length = (type == 3 ? 16 : 32) + Pad(frames[i].Length);
            foreach (long value in type == 3 ? new long[] { 3, length, frames[i].Length } : new long[] { type, length, type == 2 ? (littleEndian ? 1 << 16 : 1) : 0, nanos >> 32, nanos & 0xFFFFFFFF, frames[i].Length, frames[i].Length })
                b.AddRange(Word(value, littleEndian));
            b.AddRange(frames[i].Concat(new byte[Pad(frames[i].Length) - frames[i].Length]));
            b.AddRange(Word(length, littleEndian));
        }
        return b.ToArray();
    }
}
