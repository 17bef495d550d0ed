using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

internal sealed partial class NibbleSequence : IIndexSource
{
	public string GetName()
	{
		return "NibbleSequence";
	}

	public IEnumerable<int> EnumerateIndices(byte[] payload, int index, int length, DateTime time, Codec.FlowDirection direction, int packetNumber)
	{
		return new NibbleIterator(-2) { payload = payload, start = index, length = length, packetNumber = packetNumber };
	}

	private sealed partial class NibbleIterator : IteratorBase<int>, IEnumerable<int>, IEnumerable, IEnumerator<int>, IDisposable, IEnumerator
	{
		internal byte[] payload;
		internal int start, length, packetNumber, index;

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
			this.current = this.index * 16 + nibble;
			this.state = 1;
			return true;
		}
	}
}
