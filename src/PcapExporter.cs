using System;
using System.Collections.Generic;
using System.IO;
using PacketParser.Packets;
using SharedUtils.Pcap;

internal sealed partial class PcapExporter
{
	public PcapExporter()
	{
	}

	/// <summary>
	/// Every frame that is found and non-empty is written with an index into this list of link
	/// types.
	/// </summary>
	internal string WritePcap(string sourcePath, string outputPath, bool option1, bool option2, bool option3, bool option4, bool option5)
	{
		List<PcapFrame.DataLinkTypeEnum> list = new List<PcapFrame.DataLinkTypeEnum>();
		list.Add((PcapFrame.DataLinkTypeEnum)1);
		list.Add((PcapFrame.DataLinkTypeEnum)101);
		list.Add((PcapFrame.DataLinkTypeEnum)229);
		PcapFileWriter writer = new PcapFileWriter(ref outputPath, FileMode.Create, 4096, PcapExporter.isLittleEndian, list);
		try
		{
			foreach (Tuple<PcapFrame.DataLinkTypeEnum, long, byte[]> tuple in this.EnumerateFrames(sourcePath, option1, option2, option3, option4, option5))
			{
				if (tuple.Item3.Length != 0)
				{
					// The frame's position in the list serves as the link type, so frame types
					// that are not listed would give index -1.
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

	/// <summary>
	/// The buffer is a 1 MiB ring. A frame at offset 1048570 with length 10 copies 6 bytes from the
	/// end and then 4 from the start.
	/// </summary>
	private byte[] CopyFrameBytes(byte[] buffer, long offset, int length)
	{
		byte[] array = new byte[length];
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

	/// <summary>
	/// Checks the two bytes just before the offset against the EtherType, then rejects a pattern of
	/// 170 followed by three zeros at those positions.
	/// </summary>
	private bool IsEthernetFrame(byte[] buffer, long offset, ushort etherType)
	{
		// Needs room for a 14-byte Ethernet header before the offset.
		if (offset < 14L)
		{
			return false;
		}
		if ((int)buffer[(offset - 2L) % 1048576L] != (int)(etherType >> 8) || buffer[(offset - 1L) % 1048576L] != (byte)etherType)
		{
			return false;
		}
		byte b = buffer[(offset - 8L) % 1048576L];
		byte b2 = buffer[(offset - 3L) % 1048576L];
		byte b3 = buffer[(offset - 4L) % 1048576L];
		byte b4 = buffer[(offset - 5L) % 1048576L];
		return b != 170 || b2 != 0 || b3 != 0 || b4 != 0;
	}

	/// <summary>
	/// Plausibility check for a transport header. UDP must have its length field equal to the
	/// length; TCP uses the heuristics below.
	/// </summary>
	private bool IsValidPacket(byte protocol, long offset, int length, byte[] buffer)
	{
		if (protocol != 6)
		{
			if (protocol == 17)
			{
				return SortedRecordEnumerables.ToUInt16(buffer, offset + 4L, 1048576, false) == length;
			}
		}
		else
		{
			if (length < 20 || length > 2000)
			{
				return false;
			}
			byte b = buffer[(offset + 12L) % 1048576L];
			// The TCP data offset must be 5 to 12 words and the reserved low bits must be zero.
			if ((int)(b >> 4) < 5 || (int)(b >> 4) > 12 || (b & 15) != 0)
			{
				return false;
			}
			TcpPacket.Flags flags = new TcpPacket.Flags(buffer[(offset + 13L) % 1048576L]);
			// Without ACK, the acknowledgement number must be zero.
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
			// Accepts at most three flags set at once.
			if (num <= 3)
			{
				return true;
			}
		}
		return false;
	}

	internal IEnumerable<Tuple<PcapFrame.DataLinkTypeEnum, long, byte[]>> EnumerateFrames(string sourcePath, bool option1, bool option2, bool option3, bool option4, bool option5)
	{
		return new PcapExporter.FrameEnumerator(-2)
		{
			owner = this,
			sourcePath = sourcePath,
			option1 = option1,
			option2 = option2,
			option3 = option3,
			option4 = option4,
			option5 = option5
		};
	}

	public int totalFrames;

	public int writtenFrames;

	public long byteOffset;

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
}
