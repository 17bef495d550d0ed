using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

internal sealed partial class BitPatternTable : IIndexSource
{
	// Each copied bit gives one index: set bits from setBitOffset, clear bits from clearBitOffset.
	private readonly int maxBytes = Codec.CodecLimits.GetIndexLimit() / 16;
	private readonly int setBitOffset = 0;
	private readonly int clearBitOffset = Codec.CodecLimits.GetIndexLimit() / 2;

	public string GetName()
	{
		return "BitPatternTable";
	}

	public IEnumerable<int> EnumerateIndices(byte[] payload, int index, int length, DateTime time, Codec.FlowDirection direction, int packetNumber)
	{
		return new BitMaskIterator(-2) { owner = this, payload = payload, start = index, length = length, packetNumber = packetNumber };
	}

	private sealed partial class BitMaskIterator : IteratorBase<int>, IEnumerable<int>, IEnumerable, IEnumerator<int>, IDisposable, IEnumerator
	{
		internal BitPatternTable owner;
		internal byte[] payload;
		internal int start, length, packetNumber, index;
		internal BitArray bits;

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
					byte[] chunk = new byte[Math.Min(Math.Min(this.length, owner.maxBytes), this.payload.Length - this.start)];
					Array.Copy(this.payload, this.start, chunk, 0, chunk.Length);
					this.bits = new BitArray(chunk);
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
