/*
 * Carves IPv4 and IPv6 packets out of an arbitrary file and writes them as frames of a new pcap
 * file. WritePcap pulls tuples from EnumerateFrames, whose enumerator streams the file through a 1
 * MiB ring buffer. Each helper indexes that ring modulo its size: CopyFrameBytes copies a frame
 * out across the wrap, IsEthernetFrame checks the bytes before a packet, and IsValidPacket checks
 * its TCP or UDP header. The public fields report scan offset, percentage and frames written.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using PacketParser.Packets;
using SharedUtils.Pcap;

internal sealed partial class PcapExporter
{
	public PcapExporter()
	{
	}

	internal string WritePcap(string sourcePath, string outputPath, bool ignoreIpv4Checksum, bool findIpv4, bool findIpv6, bool withEthernetHeader, bool checkIpv6Checksum)
	{
		// The list order fixes the index passed to WriteFrame: Ethernet 0, raw 1, IPv6 2.
		List<PcapFrame.DataLinkTypeEnum> list = new List<PcapFrame.DataLinkTypeEnum>();
		list.Add(PcapFrame.DataLinkTypeEnum.LINK_LAYER_ETHERNET);
		list.Add(PcapFrame.DataLinkTypeEnum.LINK_LAYER_RAW);
		list.Add(PcapFrame.DataLinkTypeEnum.LINK_LAYER_IPV6);
		// outputPath goes by ref, so the path returned at the end is whatever the writer leaves in
		// it.
		PcapFileWriter writer = new PcapFileWriter(ref outputPath, FileMode.Create, 4096, PcapExporter.isLittleEndian, list);
		try
		{
			foreach (Tuple<PcapFrame.DataLinkTypeEnum, long, byte[]> tuple in this.EnumerateFrames(sourcePath, ignoreIpv4Checksum, findIpv4, findIpv6, withEthernetHeader, checkIpv6Checksum))
			{
				if (tuple.Item3.Length != 0)
				{
					writer.WriteFrame((uint)list.IndexOf(tuple.Item1), tuple.Item2, tuple.Item3, PcapExporter.isLittleEndian);
					this.writtenFrames++;
				}
			}
		}
		finally
		{
			((IDisposable)writer).Dispose();
		}
		return outputPath;
	}

	private byte[] CopyFrameBytes(byte[] buffer, long offset, int length)
	{
		byte[] array = new byte[length];
		// A frame can wrap the ring: for offset 1048570 and length 20, six bytes come from the
		// ring's end and (1048590 mod 1048576) = 14 from its start.
		if (offset % 1048576L + (long)length > 1048576L)
		{
			Array.Copy(buffer, offset % 1048576L, array, 0L, 1048576L - offset % 1048576L);
			Array.Copy(buffer, 0L, array, 1048576L - offset % 1048576L, (offset + (long)length) % 1048576L);
		}
		else
		{
			Array.Copy(buffer, offset % 1048576L, array, 0L, (long)length);
		}
		return array;
	}

	private Tuple<PcapFrame.DataLinkTypeEnum, long, byte[]> MakeFrameTuple(byte[] buffer, long offset, int length, PcapFrame.DataLinkTypeEnum linkType)
	{
		return new Tuple<PcapFrame.DataLinkTypeEnum, long, byte[]>(linkType, offset, this.CopyFrameBytes(buffer, offset, length));
	}

	private bool IsEthernetFrame(byte[] buffer, long offset, ushort etherType)
	{
		if (offset < 14L)
		{
			return false;
		}
		// The two bytes just before the packet must hold the EtherType big-endian, e.g. 0x86 then
		// 0xDD.
		if ((int)buffer[(offset - 2L) % 1048576L] != (int)(etherType >> 8) || buffer[(offset - 1L) % 1048576L] != (byte)etherType)
		{
			return false;
		}
		byte b = buffer[(offset - 8L) % 1048576L];
		byte b2 = buffer[(offset - 3L) % 1048576L];
		byte b3 = buffer[(offset - 4L) % 1048576L];
		byte b4 = buffer[(offset - 5L) % 1048576L];
		// A match is rejected only when the byte eight before is 170 and the three bytes before
		// the EtherType are all zero.
		return b != 170 || b2 != 0 || b3 != 0 || b4 != 0;
	}

	private bool IsValidPacket(byte protocol, long offset, int length, byte[] buffer)
	{
		if (protocol != 6)
		{
			if (protocol == 17)
			{
				// For UDP (17) the length field at offset 4 must equal the IP payload length
				// passed in.
				return GeneralUtils.ReadUInt16Circular(buffer, offset + 4L, 1048576, false) == length;
			}
		}
		else
		{
			if (length < 20 || length > 2000)
			{
				return false;
			}
			byte b = buffer[(offset + 12L) % 1048576L];
			// The data offset nibble must be 5 to 12 words (20 to 48 bytes) and the low four bits
			// zero: 0x50 passes, 0x58 fails.
			if ((int)(b >> 4) < 5 || (int)(b >> 4) > 12 || (b & 15) != 0)
			{
				return false;
			}
			TcpPacket.Flags flags = new TcpPacket.Flags(buffer[(offset + 13L) % 1048576L]);
			if (!flags.Acknowledgement)
			{
				for (int i = 8; i < 12; i++)
				{
					if (buffer[(offset + (long)i) % 1048576L] != 0)
					{
						return false;
					}
				}
			}
			if (flags.Reset && (flags.Synchronize | flags.Push | flags.UrgentPointer))
			{
				return false;
			}
			int num = 0;
			foreach (bool flag in flags.GetFlagArray())
			{
				if (flag)
				{
					num++;
				}
			}
			// At most three flags may be set; any other protocol number falls through to false.
			if (num <= 3)
			{
				return true;
			}
		}
		return false;
	}

	internal IEnumerable<Tuple<PcapFrame.DataLinkTypeEnum, long, byte[]>> EnumerateFrames(string sourcePath, bool ignoreIpv4Checksum, bool findIpv4, bool findIpv6, bool withEthernetHeader, bool checkIpv6Checksum)
	{
		// State -2 marks the enumerator as not yet started; the file is opened only on the first
		// MoveNext after GetEnumerator.
		return new PcapExporter.FrameEnumerator(-2)
		{
			owner = this,
			sourcePath = sourcePath,
			ignoreIpv4Checksum = ignoreIpv4Checksum,
			findIpv4 = findIpv4,
			findIpv6 = findIpv6,
			withEthernetHeader = withEthernetHeader,
			checkIpv6Checksum = checkIpv6Checksum
		};
	}

	public int progressPercent;

	public int writtenFrames;

	public long byteOffset;

	/// <summary>
	/// Byte values accepted for the IPv4 TOS byte and the IPv6 traffic class; MoveNext rejects a
	/// candidate header whose value is missing.
	/// </summary>
	private static readonly HashSet<byte> knownProtocols = new HashSet<byte>
	{
		0,
		1,
		2,
		3,
		4,
		8,
		12,
		16,
		18,
		24,
		28,
		32,
		35,
		40,
		44,
		48,
		56,
		58,
		64,
		72,
		80,
		88,
		96,
		100,
		104,
		108,
		112,
		120,
		128,
		136,
		144,
		152,
		156,
		159,
		160,
		164,
		168,
		176,
		184,
		186,
		192,
		200,
		204,
		208,
		209,
		216,
		224,
		238,
		240,
		252
	};

	private static readonly bool isLittleEndian = BitConverter.IsLittleEndian;

	/// <summary>
	/// Folds the 16-bit big-endian words of count bytes (odd end padded with zero) into sum, as the
	/// IP, TCP and UDP checksums add them; a correct header or packet adds up to 0xFFFF.
	/// </summary>
	private static long OnesComplementSum(byte[] buffer, long offset, int count, long sum)
	{
		for (int i = 0; i < count; i += 2)
		{
			sum += buffer[(offset + i) % 1048576L] << 8 | (i + 1 < count ? buffer[(offset + i + 1) % 1048576L] : 0);
		}
		// Carries are folded back in: 0x1FFFE becomes 0xFFFE + 1 = 0xFFFF.
		while (sum >> 16 != 0)
		{
			sum = (sum & 0xFFFF) + (sum >> 16);
		}
		return sum;
	}

	/// <summary>
	/// Scans the source file byte by byte through the 1 MiB ring for an IPv4 (findIpv4) or IPv6
	/// (findIpv6) header whose TCP or UDP packet passes IsValidPacket and that the file holds whole.
	/// IPv4 needs a known TOS and a correct header checksum unless ignoreIpv4Checksum; IPv6 a known
	/// traffic class and, with checkIpv6Checksum, a correct TCP/UDP checksum. With withEthernetHeader
	/// an Ethernet header just before it is taken along (link type 1); otherwise the packet is raw IP
	/// (101, or 229 for IPv6). The file offset serves as the timestamp, and the search goes on after
	/// the packet.
	/// </summary>
	private sealed partial class FrameEnumerator : IEnumerable<Tuple<PcapFrame.DataLinkTypeEnum, long, byte[]>>, IEnumerable, IEnumerator<Tuple<PcapFrame.DataLinkTypeEnum, long, byte[]>>, IDisposable, IEnumerator
	{
		internal PcapExporter owner;

		internal string sourcePath;

		internal bool ignoreIpv4Checksum, findIpv4, findIpv6, withEthernetHeader, checkIpv6Checksum;

		/// <summary>
		/// state is -2 when created, 0 when enumerating with the file not yet open, 1 while
		/// scanning and -1 when finished.
		/// </summary>
		private int state, initialThreadId;

		private Tuple<PcapFrame.DataLinkTypeEnum, long, byte[]> current;

		private FileStream stream;

		private byte[] buffer;

		/// <summary>
		/// offset is the scan position and end the count of bytes read so far; both are file
		/// positions that index the ring modulo its size, and size is the file length.
		/// </summary>
		private long offset, end, size;

		[DebuggerHidden]
		public FrameEnumerator(
			int state)
		{
			this.state = state;
			this.initialThreadId = Environment.CurrentManagedThreadId;
		}

		public Tuple<PcapFrame.DataLinkTypeEnum, long, byte[]> Current => this.current;

		object IEnumerator.Current => this.current;

		public IEnumerator<Tuple<PcapFrame.DataLinkTypeEnum, long, byte[]>> GetEnumerator()
		{
			// Only the first call on the creating thread reuses this instance; any other call gets
			// a memberwise clone, and either way the result is set to state 0.
			FrameEnumerator enumerator = this.state == -2 && this.initialThreadId == Environment.CurrentManagedThreadId ? this : (FrameEnumerator)this.MemberwiseClone();
			enumerator.state = 0;
			return enumerator;
		}

		IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();

		public void Reset() => throw new NotSupportedException();

		public void Dispose() => this.stream?.Dispose();

		public bool MoveNext()
		{
			if (this.state == 0)
			{
				this.stream = new FileStream(this.sourcePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
				this.buffer = new byte[1048576];
				this.size = this.stream.Length;
				this.state = 1;
			}
			for (; this.state == 1; this.offset++)
			{
				// Keeps at least 128 KiB ahead loaded, in 64 KiB reads that never cross the ring's
				// end, so the largest IP packet and the 14 bytes behind the offset are both held.
				while (this.end < this.size && this.end - this.offset < 131072L)
				{
					// Each read ends at a 64 KiB boundary: with end at 70000 it asks for at most
					// 65536 - 4464 = 61072 bytes.
					this.end += this.stream.Read(this.buffer, (int)(this.end % 1048576L), 65536 - (int)(this.end % 65536L));
				}
				this.owner.byteOffset = this.offset;
				this.owner.progressPercent = (int)(100L * this.offset / Math.Max(1L, this.size));
				// At least 28 bytes (a 20-byte IPv4 header plus 8) must be loaded; otherwise the
				// scan ends for good.
				if (this.offset + 28L > this.end)
				{
					this.state = -1;
					break;
				}
				byte first = this.buffer[this.offset % 1048576L];
				int headerLength, length;
				byte protocol;
				bool valid;
				PcapFrame.DataLinkTypeEnum linkType;
				if (this.findIpv4 && first >> 4 == 4 && (first & 15) >= 5)
				{
					headerLength = (first & 15) * 4;
					length = GeneralUtils.ReadUInt16Circular(this.buffer, this.offset + 2L, 1048576, false);
					protocol = this.buffer[(this.offset + 9L) % 1048576L];
					linkType = PcapFrame.DataLinkTypeEnum.LINK_LAYER_RAW;
					// The TTL at offset 8 must be non-zero, and the header checksum must sum to
					// 0xFFFF unless it is ignored.
					valid = PcapExporter.knownProtocols.Contains(this.buffer[(this.offset + 1L) % 1048576L]) && this.buffer[(this.offset + 8L) % 1048576L] != 0 && (this.ignoreIpv4Checksum || PcapExporter.OnesComplementSum(this.buffer, this.offset, headerLength, 0L) == 0xFFFF);
				}
				else if (this.findIpv6 && first >> 4 == 6 && this.offset + 48L <= this.end)
				{
					headerLength = 40;
					length = 40 + GeneralUtils.ReadUInt16Circular(this.buffer, this.offset + 4L, 1048576, false);
					protocol = this.buffer[(this.offset + 6L) % 1048576L];
					linkType = PcapFrame.DataLinkTypeEnum.LINK_LAYER_IPV6;
					// The traffic class straddles bytes 0 and 1, so 0x6B 0x80 gives 0xB8; byte 6
					// is the next header, and byte 7 is the hop limit, which must be non-zero.
					valid = PcapExporter.knownProtocols.Contains((byte)(first << 4 | this.buffer[(this.offset + 1L) % 1048576L] >> 4)) && this.buffer[(this.offset + 7L) % 1048576L] != 0;
				}
				else
				{
					continue;
				}
				// The packet must be at least its header plus 8 bytes, lie wholly within loaded
				// data and carry a plausible TCP or UDP header; continue advances by one byte.
				if (!valid || length < headerLength + 8 || this.offset + length > this.end || !this.owner.IsValidPacket(protocol, this.offset + headerLength, length - headerLength, this.buffer))
				{
					continue;
				}
				// The sum starts at upper-layer length plus next header and adds from byte 8. That
				// covers the pseudo-header addresses and the whole payload, so a correct checksum
				// gives 0xFFFF.
				if (linkType != PcapFrame.DataLinkTypeEnum.LINK_LAYER_RAW && this.checkIpv6Checksum && PcapExporter.OnesComplementSum(this.buffer, this.offset + 8L, length - 8, length - 40 + protocol) != 0xFFFF)
				{
					continue;
				}
				long start = this.offset;
				// Returning skips the loop's increment, so the next MoveNext resumes right after
				// this packet.
				this.offset += length;
				if (this.withEthernetHeader && this.owner.IsEthernetFrame(this.buffer, start, linkType == PcapFrame.DataLinkTypeEnum.LINK_LAYER_RAW ? (ushort)0x0800 : (ushort)0x86DD))
				{
					this.current = this.owner.MakeFrameTuple(this.buffer, start - 14L, length + 14, PcapFrame.DataLinkTypeEnum.LINK_LAYER_ETHERNET);
				}
				else
				{
					this.current = this.owner.MakeFrameTuple(this.buffer, start, length, linkType);
				}
				return true;
			}
			// Reached whenever state is not 1, so once the scan has ended every later call returns
			// false.
			return false;
		}
	}
}
