/*
 * For packets numbered below 8, yields one index per half-byte at the start of the payload, offset
 * by the half-byte's position times 16. EnumerateIndices hands the payload to an iterator class
 * whose Bind copies the given values and whose MoveNext yields one half-byte per call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

internal sealed partial class ByteDecoder : IIndexSource
{
    public ByteDecoder()
    {
    }

    public string GetName()
    {
        return StringTable.aun(-1748562379);
    }

    public bool IsDefault()
    {
        return false;
    }

    public IEnumerable<int> EnumerateIndices(byte[] readBytes, int offset, int remainingLength,
        DateTime time, Codec.FlowDirection direction, int packetNumber)
    {
        return new ByteDecoder.HalfByteIterator(-2){givenPayload = readBytes, givenStart = offset, givenLength = remainingLength, givenPacketNumber = packetNumber};
    }

    private sealed partial class HalfByteIterator : IteratorBase<int>, IEnumerable<int>, IEnumerable, IEnumerator<int>, IDisposable, IEnumerator
    {
        internal byte[] payload, givenPayload;
        internal int start, givenStart, length, givenLength, packetNumber, givenPacketNumber, index;

        protected override void Bind() { payload = givenPayload; start = givenStart; length = givenLength; packetNumber = givenPacketNumber; }

        [DebuggerHidden]
        public HalfByteIterator(
            int state)
        {
            this.state = state;
            this.initialThreadId = Environment.CurrentManagedThreadId;
        }

        bool IEnumerator.MoveNext()
        {
            // State 0 starts at the first half-byte, state 1 resumes after a yielded value, and
            // other states end the sequence.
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
            // Two half-bytes share each byte, so index / 2 is the byte position checked against
            // both the buffer and the stated length.
            if (this.start + this.index / 2 >= this.payload.Length)
            {
                return false;
            }
            if (this.index / 2 >= this.length)
            {
                return false;
            }
            // Caps positions at table size / 16, so index * 16 plus a 0 to 15 nibble stays below
            // the table size; with a table of 256, at most 16 half-bytes, or 8 bytes, are read.
            if (this.index >= Codec.CodecLimits.GetTableSize() / 16)
            {
                return false;
            }
            int position = this.start + this.index / 2;
            // Even positions pass true and odd positions pass false.
            bool highNibble = (this.index & 1) == 0;
            byte nibble = HashHelper.SelectNibble(this.payload[position], highNibble);
            this.current = this.index * 16 + nibble;
            this.state = 1;
            return true;
        }
    }
}
