using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using System.Windows.Forms;
using PacketParser.Utils;
using SharedUtils.Pcap;

internal sealed partial class MaskSequence : IIndexSource
{
	private sealed partial class MaskIterator : IEnumerable<int>, IEnumerable, IEnumerator<int>, IDisposable, IEnumerator
	{
		[DebuggerHidden]
		public MaskIterator(
			int state)
		{
			this.state = state;
			this.initialThreadId = Environment.CurrentManagedThreadId;
		}

		bool IEnumerator.MoveNext()
		{
			switch (this.state)
			{
				case 0:
				{
					this.state = -1;
					// The mask is a sliding window of bits. The previous 5 bits move down and the
					// new 5 divisibility bits fill bits 5 to 9, so each result encodes this value
					// and the one before it.
					this.owner.mask >>= 5;
					uint bits = 0U;
					for (int i = 0; i < 5; i++)
					{
						// Bit i is set when the value is divisible by divisors[i]. A zero divisor
						// would throw here.
						if (this.value % this.owner.divisors[i] == 0)
						{
							bits |= 1U << i;
						}
					}
					this.owner.mask |= bits << 5;
					this.current = (int)this.owner.mask;
					this.state = 1;
					return true;
				}

				case 1:
					this.state = -1;
					break;
			}
			return false;
		}
	}
}

public sealed partial class PayloadEncoderForm : Form
{
	private sealed partial class PayloadEncodingIterator : IEnumerable<byte[]>, IEnumerable, IEnumerator<byte[]>, IDisposable, IEnumerator
	{
		[DebuggerHidden]
		public PayloadEncodingIterator(
			int state)
		{
			this.state = state;
			this.initialThreadId = Environment.CurrentManagedThreadId;
		}

		bool IEnumerator.MoveNext()
		{
			bool handled = false;
			try
			{
				switch (this.state)
				{
					case 0:
						this.state = -1;
						this.text = this.searchText;
						if (this.upperCase)
						{
							this.text = this.text.ToUpperInvariant();
						}
						this.encodingEnumerator = this.encodings.GetEnumerator();
						this.state = -3;
						break;

					case 2:
						this.state = -3;
						this.current = Encoding.ASCII.GetBytes(this.shiftedBase64);
						this.state = 3;
						handled = true;
						return true;

					case 3:
						this.state = -3;
						this.current = Encoding.ASCII.GetBytes(this.doubleShiftedBase64);
						this.state = 4;
						handled = true;
						return true;

					case 4:
						this.state = -3;
						this.shiftedBase64 = null;
						this.doubleShiftedBase64 = null;
						break;

					case 7:
						this.state = -3;
						this.current = Encoding.Unicode.GetBytes(this.text);
						this.state = 8;
						handled = true;
						return true;

					case 10:
						this.state = -3;
						this.current = Encoding.ASCII.GetBytes(Uri.EscapeDataString(this.text));
						this.state = 11;
						handled = true;
						return true;

					case 1:
					case 5:
					case 6:
					case 8:
					case 9:
					case 11:
					case 12:
					case 13:
						this.state = -3;
						break;

					default:
						handled = true;
						return false;
				}
				while (this.encodingEnumerator.MoveNext())
				{
					PayloadEncodings encoding = this.encodingEnumerator.Current;
					if (encoding == PayloadEncodings.ASCII)
					{
						this.current = Encoding.ASCII.GetBytes(this.text);
						this.state = 1;
						handled = true;
						return true;
					}
					if (encoding == PayloadEncodings.Base64)
					{
						// The Base64 forms are built from the search text as given, without the
						// upper-casing applied to the other encodings.
						string encoded = Convert.ToBase64String(Encoding.ASCII.GetBytes(this.searchText), Base64FormattingOptions.None);
						// Keeps only whole Base64 digits: each char is 8 bits and each digit 6, so
						// a 5-char text gives 40 / 6 = 6 digits. A trailing digit that would also
						// depend on the byte after the match is dropped, so the bytes can match
						// inside a longer encoded stream.
						encoded = encoded.Substring(0, this.searchText.Length * 8 / 6);
						this.shiftedBase64 = Convert.ToBase64String(Encoding.ASCII.GetBytes(StringTable.GetString(-1748549275) + this.searchText), Base64FormattingOptions.None);
						// A one-byte prefix shifts the text 8 bits, so the first 2 digits hold
						// prefix bits and are skipped. The length (n * 8 - 4) / 6 counts only
						// digits made purely from the text; for 5 chars that is 36 / 6 = 6.
						this.shiftedBase64 = this.shiftedBase64.Substring(2, (this.searchText.Length * 8 - 4) / 6);
						this.doubleShiftedBase64 = Convert.ToBase64String(Encoding.ASCII.GetBytes(StringTable.GetString(-1748542608) + this.searchText), Base64FormattingOptions.None);
						// A two-byte prefix shifts the text 16 bits, so 3 digits are skipped. The
						// length (n * 8 - 2) / 6 counts whole text digits; for 5 chars that is 38
						// / 6 = 6. Together with the unshifted form this covers all three byte
						// alignments of the text.
						this.doubleShiftedBase64 = this.doubleShiftedBase64.Substring(3, (this.searchText.Length * 8 - 2) / 6);
						// The unshifted form is returned first. The shifted forms are returned by
						// states 2 and 3 on the next two calls, then cleared in state 4 before the
						// enumerator moves on.
						this.current = Encoding.ASCII.GetBytes(encoded);
						this.state = 2;
						handled = true;
						return true;
					}
					if (encoding == PayloadEncodings.UTF8)
					{
						this.current = Encoding.UTF8.GetBytes(this.text);
						this.state = 5;
						handled = true;
						return true;
					}
					if (encoding.ToString().StartsWith(StringTable.GetString(-1748542599)))
					{
						// The code page number is read from the enum name after its first 9
						// characters. A name past the prefix that is not a number makes int.Parse
						// throw, and the finally block then disposes the iterator.
						int codePage = int.Parse(encoding.ToString().Substring(9));
						this.current = Encoding.GetEncoding(codePage).GetBytes(this.text);
						this.state = 6;
						handled = true;
						return true;
					}
					if (encoding == PayloadEncodings.UTF16)
					{
						this.current = Encoding.BigEndianUnicode.GetBytes(this.text);
						this.state = 7;
						handled = true;
						return true;
					}
					if (encoding == PayloadEncodings.QuotedPrintable)
					{
						this.current = ByteConverter.ToQuotedPrintable(this.text).ToArray();
						this.state = 9;
						handled = true;
						return true;
					}
					if (encoding == PayloadEncodings.URL)
					{
						this.current = Encoding.ASCII.GetBytes(Uri.EscapeUriString(this.text));
						this.state = 10;
						handled = true;
						return true;
					}
					if (encoding == PayloadEncodings.HTML)
					{
						this.current = Encoding.ASCII.GetBytes(WebUtility.HtmlEncode(this.text));
						this.state = 12;
						handled = true;
						return true;
					}
					if (encoding == PayloadEncodings.DNS)
					{
						// DNS output is made only when the text holds the separator string;
						// otherwise this encoding yields nothing and the loop goes on to the next
						// one.
						if (!this.text.Contains(StringTable.GetString(-1748538791)))
						{
							continue;
						}
						IdnMapping idnMapping = new IdnMapping();
						List<byte> list = new List<byte>();
						try
						{
							char[] separators = new char[] { '.' };
							// Outer separators are trimmed first so no empty first or last label
							// is made. IdnMapping.GetAscii throws on names it cannot map, and the
							// catch below turns that into no output.
							string[] labels = idnMapping.GetAscii(this.text.Trim(separators)).Split(separators);
							for (int i = 0; i < labels.Length; i++)
							{
								string label = labels[i];
								// Length is written as one byte, so a label over 255 chars cannot
								// be encoded and drops the whole DNS form.
								if (label.Length > 255)
								{
									list = null;
									break;
								}
								// Empty labels, such as from "a..b", are skipped so no zero-length
								// byte is emitted mid-name.
								if (label.Length > 0)
								{
									list.Add((byte)label.Length);
									list.AddRange(Encoding.ASCII.GetBytes(label));
								}
							}
						}
						catch
						{
							list = null;
						}
						if (list == null || list.Count <= 0)
						{
							continue;
						}
						this.current = list.ToArray();
						this.state = 13;
						handled = true;
						return true;
					}
					// Any encoding value not handled above is an error rather than being skipped
					// silently.
					throw new Exception(StringTable.GetString(-1748542647) + encoding.ToString());
				}
				this.DisposeEncodingEnumerator();
				this.encodingEnumerator = null;
				handled = true;
				return false;
			}
			finally
			{
				// Runs only when an exception left the method, so the encoding enumerator is
				// released on failure as well as on normal end.
				if (!handled)
				{
					((IDisposable)this).Dispose();
				}
			}
		}
	}
}

internal sealed partial class PortPairSegmenter : IIndexSource
{
	private sealed partial class SegmentEnumerator : IEnumerable<int>, IEnumerable, IEnumerator<int>, IDisposable, IEnumerator
	{
		[DebuggerHidden]
		public SegmentEnumerator(
			int state)
		{
			this.state = state;
			this.initialThreadId = Environment.CurrentManagedThreadId;
		}

		bool IEnumerator.MoveNext()
		{
			PortPairSegmenter owner = this.owner;
			switch (this.state)
			{
				case 0:
				{
					this.state = -1;
					List<ushort> ports = new List<ushort>();
					// Reads at most 16 two-byte pairs. The payload end, the given length and the
					// pair count all bound it, so an odd trailing byte is ignored.
					for (int i = 0; this.start + 2 * i + 1 < this.payload.Length && 2 * i + 1 < this.length && i < 16; i++)
					{
						ushort port = owner.CombinePorts(this.payload[this.start + i * 2], this.payload[this.start + i * 2 + 1]);
						if (!ports.Contains(port))
						{
							ports.Add(port);
						}
					}
					int matches = 0;
					foreach (ushort port in ports)
					{
						if (owner.segmentPorts.Contains(port))
						{
							matches++;
						}
					}
					// The match count is capped at segmentSize - 1 so the result stays inside the
					// block picked by the direction offset.
					int result = owner.ComputeDirectionOffset(owner.direction, this.direction) + Math.Min(matches, owner.segmentSize - 1);
					// These ports and this direction become the reference for the next packet, so
					// results depend on packet order.
					owner.segmentPorts = ports;
					owner.direction = this.direction;
					this.current = result;
					this.state = 1;
					return true;
				}

				case 1:
					this.state = -1;
					return false;
			}
			return false;
		}
	}
}

public sealed partial class HostStatistics : IEquatable<HostStatistics>, IEqualityComparer<HostStatistics>, IComparable<HostStatistics>
{
	private sealed partial class PortEnumerator : IEnumerable<ushort>, IEnumerable, IEnumerator<ushort>, IDisposable, IEnumerator
	{
		[DebuggerHidden]
		public PortEnumerator(
			int state)
		{
			this.state = state;
			this.initialThreadId = Environment.CurrentManagedThreadId;
		}

		bool IEnumerator.MoveNext()
		{
			bool handled = false;
			try
			{
				HostStatistics owner = this.owner;
				switch (this.state)
				{
					case 0:
						this.state = -1;
						if (owner.tcpSourcePorts == null)
						{
							handled = true;
							return false;
						}
						this.portEnumerator = owner.tcpSourcePorts.GetEnumerator();
						this.state = -3;
						break;

					case 1:
						this.state = -3;
						break;

					default:
						handled = true;
						return false;
				}
				if (this.portEnumerator.MoveNext())
				{
					this.current = this.portEnumerator.Current;
					this.state = 1;
					handled = true;
					return true;
				}
				this.DisposePortEnumerator();
				this.portEnumerator = default(HashSet<ushort>.Enumerator);
				handled = true;
				return false;
			}
			finally
			{
				if (!handled)
				{
					((IDisposable)this).Dispose();
				}
			}
		}
	}

	private sealed partial class AltSetKeyEnumerator : IEnumerable<ushort>, IEnumerable, IEnumerator<ushort>, IDisposable, IEnumerator
	{
		[DebuggerHidden]
		public AltSetKeyEnumerator(
			int state)
		{
			this.state = state;
			this.initialThreadId = Environment.CurrentManagedThreadId;
		}

		bool IEnumerator.MoveNext()
		{
			bool handled = false;
			try
			{
				HostStatistics owner = this.owner;
				switch (this.state)
				{
					case 0:
						this.state = -1;
						if (owner.udpServerPorts == null)
						{
							handled = true;
							return false;
						}
						this.portEnumerator = owner.udpServerPorts.GetEnumerator();
						this.state = -3;
						break;

					case 1:
						this.state = -3;
						break;

					default:
						handled = true;
						return false;
				}
				if (this.portEnumerator.MoveNext())
				{
					this.current = this.portEnumerator.Current;
					this.state = 1;
					handled = true;
					return true;
				}
				this.DisposePortEnumerator();
				this.portEnumerator = default(HashSet<ushort>.Enumerator);
				handled = true;
				return false;
			}
			finally
			{
				if (!handled)
				{
					((IDisposable)this).Dispose();
				}
			}
		}
	}
}

internal sealed partial class ChannelSequence : IIndexSource
{
	private sealed partial class ChannelSequenceIterator : IEnumerable<int>, IEnumerable, IEnumerator<int>, IDisposable, IEnumerator
	{
		[DebuggerHidden]
		public ChannelSequenceIterator(
			int state)
		{
			this.state = state;
			this.initialThreadId = Environment.CurrentManagedThreadId;
		}

		bool IEnumerator.MoveNext()
		{
			ChannelSequence owner = this.owner;
			switch (this.state)
			{
				case 0:
					this.state = -1;
					if (this.packetNumber >= 3)
					{
						return false;
					}
					this.index = this.start;
					break;

				case 1:
				case 2:
					this.state = -1;
					this.index++;
					break;

				default:
					return false;
			}
			// At most 10 bytes are read from start, bounded by the payload and the given length.
			for (; this.index < this.start + this.length && this.index < this.payload.Length && this.index < this.start + 10; this.index++)
			{
				int shift = 0;
				if (owner.smallBlockSize > 1)
				{
					// With a small block size above 1, each byte position in the block gets its
					// own 256-value band. For example, size 4 and position 5 give 5 % 4 = 1, shift
					// 256.
					shift = (this.index - this.start) % owner.smallBlockSize << 8;
				}
				if (this.direction == Codec.FlowDirection.ClientToServer)
				{
					this.current = (this.payload[this.index] + shift) % Codec.CodecLimits.GetTableSize();
					this.state = 1;
					return true;
				}
				if (this.direction == Codec.FlowDirection.ServerToClient)
				{
					// Server-to-client values are moved up by secondaryBlockSize so they are kept
					// apart from client-to-server values before the modulo wraps them.
					this.current = (this.payload[this.index] + shift + owner.secondaryBlockSize) % Codec.CodecLimits.GetTableSize();
					this.state = 2;
					return true;
				}
			}
			return false;
		}
	}
}

internal sealed partial class ChunkedDecoder : IIndexSource
{
	private sealed partial class DecodeEnumerator : IEnumerable<int>, IEnumerable, IEnumerator<int>, IDisposable, IEnumerator
	{
		[DebuggerHidden]
		public DecodeEnumerator(
			int state)
		{
			this.state = state;
			this.initialThreadId = Environment.CurrentManagedThreadId;
		}

		bool IEnumerator.MoveNext()
		{
			switch (this.state)
			{
				case 0:
					this.state = -1;
					if (this.packetNumber >= 2)
					{
						return false;
					}
					this.histogram = new byte[64];
					// Builds a 64-bucket histogram over at most the first 50 bytes. Any packet
					// from number 2 onward yields nothing.
					for (int j = 0; j < 50 && j + this.start < this.payload.Length && j < this.length; j++)
					{
						int bucket = HashHelper.ModReduce((int)this.payload[this.start + j], 6);
						this.histogram[bucket]++;
					}
					this.index = 0;
					break;

				case 1:
					this.state = -1;
					this.index++;
					break;

				default:
					return false;
			}
			if (this.index >= this.histogram.Length)
			{
				this.histogram = null;
				return false;
			}
			// The bucket index sits in the high bits and the count in the low 4 bits. The count is
			// capped at 15 so it never spills into the index; bucket 3 with count 20 gives 3 << 4
			// ^ 15 = 63.
			this.current = this.index << 4 ^ Math.Min(this.histogram[this.index], (byte)15);
			this.state = 1;
			return true;
		}
	}
}

internal sealed partial class AttributeContainer : CaptureFile
{
	private sealed partial class AttributeReader : IEnumerable<Tuple<ushort, byte[]>>, IEnumerable, IEnumerator<Tuple<ushort, byte[]>>, IDisposable, IEnumerator
	{
		[DebuggerHidden]
		public AttributeReader(
			int state)
		{
			this.state = state;
			this.initialThreadId = Environment.CurrentManagedThreadId;
		}

		bool IEnumerator.MoveNext()
		{
			switch (this.state)
			{
				case 0:
					this.state = -1;
					break;

				case 1:
				{
					this.state = -1;
					// Option values are padded to a 4-byte boundary. A length of 5 gives padding
					// 3, so the next option starts 4 + 5 + 3 = 12 bytes on.
					int padding = (4 - this.optionLength % 4) % 4;
					this.position += 4 + this.optionLength + padding;
					break;
				}

				default:
					return false;
			}
			while (this.position < this.block.GetData().Length)
			{
				ushort code = ByteConverter.ToUInt16(this.block.GetData(), this.position, this.reverseByteOrder);
				this.optionLength = ByteConverter.ToUInt16(this.block.GetData(), this.position + 2, this.reverseByteOrder);
				// Options with code 0 are stepped over and not returned.
				if (code != 0)
				{
					// A length that runs past the block end makes Array.Copy throw.
					byte[] value = new byte[(int)this.optionLength];
					Array.Copy(this.block.GetData(), this.position + 4, value, 0, value.Length);
					this.current = new Tuple<ushort, byte[]>(code, value);
					this.state = 1;
					return true;
				}
				int skip = (4 - this.optionLength % 4) % 4;
				this.position += 4 + this.optionLength + skip;
			}
			return false;
		}
	}

	private sealed partial class NestedAttributeEnumerator : IEnumerable<FlowPacket>, IEnumerable, IEnumerator<FlowPacket>, IDisposable, IEnumerator
	{
		[DebuggerHidden]
		public NestedAttributeEnumerator(
			int state)
		{
			this.state = state;
			this.initialThreadId = Environment.CurrentManagedThreadId;
		}

		bool IEnumerator.MoveNext()
		{
			bool handled = false;
			try
			{
				AttributeContainer owner = this.owner;
				bool resumeEntries;
				switch (this.state)
				{
					case 0:
						this.state = -1;
						this.groupEnumerator = owner.chunks.GetEnumerator();
						this.state = -3;
						resumeEntries = false;
						break;

					case 1:
						this.state = -4;
						resumeEntries = true;
						break;

					default:
						handled = true;
						return false;
				}
				// resumeEntries lets a resumed call go on with the current group's entries before
				// moving to the next group.
				while (resumeEntries || this.groupEnumerator.MoveNext())
				{
					if (!resumeEntries)
					{
						AttributeContainer.AttributeGroup group = this.groupEnumerator.Current;
						this.entryEnumerator = group.GetEntries().GetEnumerator();
						this.state = -4;
					}
					resumeEntries = false;
					if (this.entryEnumerator.MoveNext())
					{
						AttributeContainer.AttributeEntry entry = this.entryEnumerator.Current;
						this.current = entry;
						this.state = 1;
						handled = true;
						return true;
					}
					this.DisposeEntryEnumerator();
					this.entryEnumerator = default(List<AttributeContainer.AttributeEntry>.Enumerator);
				}
				this.DisposeGroupEnumerator();
				this.groupEnumerator = default(List<AttributeContainer.AttributeGroup>.Enumerator);
				handled = true;
				return false;
			}
			finally
			{
				if (!handled)
				{
					((IDisposable)this).Dispose();
				}
			}
		}
	}
}

internal sealed partial class DirectionalOffsets : IIndexSource
{
	private sealed partial class DirectionalOffsetIterator : IEnumerable<int>, IEnumerable, IEnumerator<int>, IDisposable, IEnumerator
	{
		[DebuggerHidden]
		public DirectionalOffsetIterator(
			int state)
		{
			this.state = state;
			this.initialThreadId = Environment.CurrentManagedThreadId;
		}

		bool IEnumerator.MoveNext()
		{
			DirectionalOffsets owner = this.owner;
			switch (this.state)
			{
				case 0:
					this.state = -1;
					if (this.packetNumber >= 4)
					{
						return false;
					}
					if (this.direction == Codec.FlowDirection.ClientToServer)
					{
						this.baseOffset = owner.origin;
					}
					else if (this.direction == Codec.FlowDirection.ServerToClient)
					{
						this.baseOffset = owner.halfSize;
					}
					else
					{
						return false;
					}
					this.index = 0;
					break;

				case 1:
					this.state = -1;
					this.index++;
					break;

				default:
					return false;
			}
			// Stops after the given length, after smallSize bytes, or at the payload end,
			// whichever comes first.
			if (this.index >= this.length || this.index >= owner.smallSize || this.start + this.index >= this.payload.Length)
			{
				return false;
			}
			// Each packet number takes its own quarterSize band above the direction base, and each
			// byte position takes 16 slots for its folded nibble value.
			this.current = this.baseOffset + owner.quarterSize * this.packetNumber + this.index * 16 + HashHelper.FoldNibble(this.payload[this.start + this.index]);
			this.state = 1;
			return true;
		}
	}
}

internal sealed partial class BitPatternTable : IIndexSource
{
	private sealed partial class BitMaskIterator : IEnumerable<int>, IEnumerable, IEnumerator<int>, IDisposable, IEnumerator
	{
		[DebuggerHidden]
		public BitMaskIterator(
			int state)
		{
			this.state = state;
			this.initialThreadId = Environment.CurrentManagedThreadId;
		}

		bool IEnumerator.MoveNext()
		{
			BitPatternTable owner = this.owner;
			switch (this.state)
			{
				case 0:
				{
					this.state = -1;
					if (this.packetNumber >= 8 || this.payload.Length <= this.start)
					{
						return false;
					}
					// The copy is capped by length, maxBytes and the bytes left, so the BitArray
					// never reads past the payload.
					byte[] array = new byte[Math.Min(Math.Min(this.length, owner.maxBytes), this.payload.Length - this.start)];
					Array.Copy(this.payload, this.start, array, 0, array.Length);
					this.bits = new BitArray(array);
					this.index = 0;
					break;
				}

				case 1:
				case 2:
					this.state = -1;
					this.index++;
					break;

				default:
					return false;
			}
			if (this.index >= this.bits.Length)
			{
				this.bits = null;
				return false;
			}
			if (this.bits[this.index])
			{
				// Set and clear bits are sent to separate ranges, so every bit position gives
				// exactly one index.
				this.current = owner.setBitOffset + this.index;
				this.state = 1;
				return true;
			}
			this.current = owner.clearBitOffset + this.index;
			this.state = 2;
			return true;
		}
	}
}

internal sealed partial class NibbleSequence : IIndexSource
{
	private sealed partial class NibbleIterator : IEnumerable<int>, IEnumerable, IEnumerator<int>, IDisposable, IEnumerator
	{
		[DebuggerHidden]
		public NibbleIterator(
			int state)
		{
			this.state = state;
			this.initialThreadId = Environment.CurrentManagedThreadId;
		}

		bool IEnumerator.MoveNext()
		{
			switch (this.state)
			{
				case 0:
					this.state = -1;
					if (this.packetNumber >= 3)
					{
						return false;
					}
					this.index = 0;
					break;

				case 1:
					this.state = -1;
					this.index++;
					break;

				default:
					return false;
			}
			if (this.start + this.index / 2 >= this.payload.Length)
			{
				return false;
			}
			if (this.index / 2 >= this.length)
			{
				return false;
			}
			// Each nibble position takes 16 slots, so index * 16 + nibble stays below the table
			// size.
			if (this.index >= Codec.CodecLimits.GetTableSize() / 16)
			{
				return false;
			}
			int position = this.start + this.index / 2;
			// Even indexes take the high nibble and odd ones the low nibble of the same byte.
			bool highNibble = (this.index & 1) == 0;
			byte nibble = HashHelper.SelectNibble(this.payload[position], highNibble);
			this.current = this.index * 16 + (int)nibble;
			this.state = 1;
			return true;
		}
	}
}

internal sealed partial class PcapExporter
{
	private sealed partial class FrameEnumerator : IEnumerable<Tuple<PcapFrame.DataLinkTypeEnum, long, byte[]>>, IEnumerable, IEnumerator<Tuple<PcapFrame.DataLinkTypeEnum, long, byte[]>>, IDisposable, IEnumerator
	{
		[DebuggerHidden]
		public FrameEnumerator(
			int state)
		{
			this.state = state;
			this.initialThreadId = Environment.CurrentManagedThreadId;
		}
	}
}

internal sealed partial class ChecksumFilter : IIndexSource
{
	private sealed partial class ChecksumEnumerator : IEnumerable<int>, IEnumerable, IEnumerator<int>, IDisposable, IEnumerator
	{
		[DebuggerHidden]
		public ChecksumEnumerator(
			int state)
		{
			this.state = state;
			this.initialThreadId = Environment.CurrentManagedThreadId;
		}

		bool IEnumerator.MoveNext()
		{
			ChecksumFilter owner = this.owner;
			switch (this.state)
			{
				case 0:
					this.state = -1;
					if (owner.position >= 5)
					{
						return false;
					}
					// Client and server turns alternate: a key is taken from one side only after
					// the other side took its turn. At most 5 turns count toward the position
					// limit.
					if (this.direction == Codec.FlowDirection.ClientToServer && owner.isSourceEnabled)
					{
						int len = Math.Min(this.payload.Length - this.start, this.length);
						if (len < 0)
						{
							return false;
						}
						// The key holds at most the first 3 payload bytes. It is empty when start
						// equals the payload length.
						owner.targetKey = new byte[Math.Min(3, len)];
						Array.Copy(this.payload, this.start, owner.targetKey, 0, owner.targetKey.Length);
						owner.isSourceEnabled = false;
						owner.isTargetEnabled = true;
						owner.position++;
						this.current = owner.ComputeChecksum(owner.sourceKey, owner.targetKey);
						this.state = 1;
						return true;
					}
					if (this.direction == Codec.FlowDirection.ServerToClient && owner.isTargetEnabled)
					{
						int len2 = Math.Min(this.payload.Length - this.start, this.length);
						if (len2 < 0)
						{
							return false;
						}
						owner.sourceKey = new byte[Math.Min(3, len2)];
						Array.Copy(this.payload, this.start, owner.sourceKey, 0, owner.sourceKey.Length);
						owner.isTargetEnabled = false;
						owner.isSourceEnabled = true;
						owner.position++;
						this.current = owner.ComputeChecksum(owner.targetKey, owner.sourceKey);
						this.state = 4;
						return true;
					}
					return false;

				case 1:
					this.state = -1;
					// After the plain checksum, two keyed checksums follow on the next calls, with
					// keys in the same order as the first one.
					this.current = owner.ComputeKeyedChecksum(owner.sourceKey, owner.targetKey, StringTable.GetString(-1748563667));
					this.state = 2;
					return true;

				case 2:
					this.state = -1;
					this.current = owner.ComputeKeyedChecksum(owner.sourceKey, owner.targetKey, StringTable.GetString(-1748563661));
					this.state = 3;
					return true;

				case 3:
					this.state = -1;
					return false;

				case 4:
					this.state = -1;
					this.current = owner.ComputeKeyedChecksum(owner.targetKey, owner.sourceKey, StringTable.GetString(-1748563655));
					this.state = 5;
					return true;

				case 5:
					this.state = -1;
					this.current = owner.ComputeKeyedChecksum(owner.targetKey, owner.sourceKey, StringTable.GetString(-1748563703));
					this.state = 6;
					return true;

				case 6:
					this.state = -1;
					return false;

				default:
					return false;
			}
		}
	}
}

internal sealed partial class CandidateMatcher : IIndexSource
{
	private sealed partial class CandidateIterator : IEnumerable<int>, IEnumerable, IEnumerator<int>, IDisposable, IEnumerator
	{
		[DebuggerHidden]
		public CandidateIterator(
			int state)
		{
			this.state = state;
			this.initialThreadId = Environment.CurrentManagedThreadId;
		}

		bool IEnumerator.MoveNext()
		{
			CandidateMatcher owner = this.owner;
			switch (this.state)
			{
				case 0:
					this.state = -1;
					this.keys = new List<ushort>();
					this.index = 0;
					break;

				case 1:
					this.state = -1;
					this.index++;
					break;

				default:
					return false;
			}
			// Yields one index for each pair found in the previous packet's keys. The key list is
			// only handed over once the loop ends, so an enumeration stopped early keeps the old
			// keys.
			for (; this.start + 2 * this.index + 1 < this.payload.Length && 2 * this.index + 1 < this.length && this.index < 16; this.index++)
			{
				ushort key = owner.MakeKey(this.payload[this.start + this.index * 2], this.payload[this.start + this.index * 2 + 1]);
				if (!this.keys.Contains(key))
				{
					this.keys.Add(key);
				}
				if (owner.keyBuffer.Contains(key))
				{
					this.current = owner.ComputeOffset(owner.currentDirection, this.direction) + Math.Min(this.index, owner.unitSize - 1);
					this.state = 1;
					return true;
				}
			}
			owner.keyBuffer = this.keys;
			owner.currentDirection = this.direction;
			return false;
		}
	}
}

internal sealed partial class EmptySequenceSource : IIndexSource
{
	private sealed partial class EmptyEnumerator : IEnumerable<int>, IEnumerable, IEnumerator<int>, IDisposable, IEnumerator
	{
		[DebuggerHidden]
		public EmptyEnumerator(
			int state)
		{
			this.state = state;
			this.initialThreadId = Environment.CurrentManagedThreadId;
		}

		bool IEnumerator.MoveNext()
		{
			EmptySequenceSource owner = this.owner;
			if (this.state == 0)
			{
				this.state = -1;
				int num = 0;
				int num2 = 0;
				if (this.direction == Codec.FlowDirection.ClientToServer)
				{
					num = this.value - owner.seedValue;
					owner.seedValue = this.value;
				}
				else if (this.direction == Codec.FlowDirection.ServerToClient)
				{
					num = this.value - owner.counter;
					owner.counter = this.value;
					num2 = Codec.CodecLimits.GetTableSize() / 2;
				}
				// Uses the absolute change since the last value in the same direction, kept in the
				// lower half for client-to-server and the upper half for server-to-client.
				if (num < 0)
				{
					num = -num;
				}
				num %= Codec.CodecLimits.GetTableSize() / 2;
				this.current = num + num2;
				this.state = 1;
				return true;
			}
			if (this.state != 1)
			{
				return false;
			}
			this.state = -1;
			return false;
		}
	}
}

internal sealed partial class BigEndianReader : IIndexSource
{
	private sealed partial class BigEndianIterator : IEnumerable<int>, IEnumerable, IEnumerator<int>, IDisposable, IEnumerator
	{
		[DebuggerHidden]
		public BigEndianIterator(
			int state)
		{
			this.state = state;
			this.initialThreadId = Environment.CurrentManagedThreadId;
		}

		bool IEnumerator.MoveNext()
		{
			if (this.state != 0)
			{
				if (this.state != 1)
				{
					return false;
				}
				this.state = -1;
				return false;
			}
			this.state = -1;
			if (this.packetNumber >= 2)
			{
				return false;
			}
			// Payloads shorter than 4 bytes yield nothing. Otherwise up to 4 bytes are read as one
			// big-endian number.
			if (this.length < 4)
			{
				return false;
			}
			int num = 0;
			for (int i = 0; i < 4; i++)
			{
				if (i >= this.length)
				{
					break;
				}
				if (this.start + i >= this.payload.Length)
				{
					break;
				}
				// Four bytes shifted into an int can make it negative when the top byte is 0x80 or
				// more.
				num <<= 8;
				num += (int)this.payload[this.start + i];
			}
			this.current = HashHelper.ReduceModulo(num, 10, true);
			this.state = 1;
			return true;
		}
	}
}

internal sealed partial class IndexedTable : IIndexSource
{
	private sealed partial class IndexedTableIterator : IEnumerable<int>, IEnumerable, IEnumerator<int>, IDisposable, IEnumerator
	{
		[DebuggerHidden]
		public IndexedTableIterator(
			int state)
		{
			this.state = state;
			this.initialThreadId = Environment.CurrentManagedThreadId;
		}

		bool IEnumerator.MoveNext()
		{
			IndexedTable owner = this.owner;
			if (this.state == 0)
			{
				this.state = -1;
				if (this.packetNumber >= 4)
				{
					return false;
				}
				if (this.tableIndex == 0)
				{
					// Table index 0 yields nothing.
					return false;
				}
				// Each packet number takes a band of maxSize values above the threshold for the
				// table index, and the scaled length picks the place inside the band.
				this.current = owner.thresholds[this.tableIndex] + this.packetNumber * owner.maxSize + owner.ScaleSize(this.length);
				this.state = 1;
				return true;
			}
			if (this.state != 1)
			{
				return false;
			}
			this.state = -1;
			return false;
		}
	}
}

internal sealed partial class BitmaskCodec : IIndexSource
{
	private sealed partial class ModuloIndexIterator : IEnumerable<int>, IEnumerable, IEnumerator<int>, IDisposable, IEnumerator
	{
		[DebuggerHidden]
		public ModuloIndexIterator(
			int state)
		{
			this.state = state;
			this.initialThreadId = Environment.CurrentManagedThreadId;
		}

		bool IEnumerator.MoveNext()
		{
			BitmaskCodec owner = this.owner;
			switch (this.state)
			{
				case 0:
					this.state = -1;
					// Only the first packet of a flow is read.
					if (this.packetNumber != 0)
					{
						return false;
					}
					this.index = 0;
					break;

				case 1:
					this.state = -1;
					this.index++;
					break;

				default:
					return false;
			}
			if (this.index >= Math.Min(owner.secondBits, this.length))
			{
				return false;
			}
			if (this.start + this.index >= this.payload.Length)
			{
				return false;
			}
			// The byte index fills the bits above the low firstBits bits of the byte; with
			// firstBits 4 and index 2, byte 0x3A gives (2 << 4) + 0xA = 42.
			this.current = ((this.index << owner.firstBits) + (this.payload[this.start + this.index] & BitmaskCodec.maskTable[owner.firstBits])) % Codec.CodecLimits.GetTableSize();
			this.state = 1;
			return true;
		}
	}
}

internal sealed partial class ByteDecoder : IIndexSource
{
	private sealed partial class HalfByteIterator : IEnumerable<int>, IEnumerable, IEnumerator<int>, IDisposable, IEnumerator
	{
		[DebuggerHidden]
		public HalfByteIterator(
			int state)
		{
			this.state = state;
			this.initialThreadId = Environment.CurrentManagedThreadId;
		}

		bool IEnumerator.MoveNext()
		{
			switch (this.state)
			{
				case 0:
					this.state = -1;
					if (this.packetNumber >= 8)
					{
						return false;
					}
					this.index = 0;
					break;

				case 1:
					this.state = -1;
					this.index++;
					break;

				default:
					return false;
			}
			if (this.start + this.index / 2 >= this.payload.Length)
			{
				return false;
			}
			if (this.index / 2 >= this.length)
			{
				return false;
			}
			// Stops when the next 16-slot group would pass the table size.
			if (this.index >= Codec.CodecLimits.GetTableSize() / 16)
			{
				return false;
			}
			int position = this.start + this.index / 2;
			bool highNibble = (this.index & 1) == 0;
			byte b = HashHelper.SelectNibble(this.payload[position], highNibble);
			this.current = this.index * 16 + (int)b;
			this.state = 1;
			return true;
		}
	}
}
