/*
 * Turns the first bytes of a frame's payload into 64 index values, one per histogram bucket, each
 * value summarizing how many of those bytes fell into that bucket. EnumerateIndices only stores
 * its arguments in a new DecodeEnumerator. The histogram is built on the first MoveNext, and the
 * values are produced lazily, one per call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

internal sealed partial class ChunkedDecoder : IIndexSource
{
    #region IIndexSource Members
    public string Name
    {
        get { return StringTable.Get(-1748563353); }
    }

    public string GetName()
    {
        return Name;
    }

    /// <summary>
    /// Returns a fresh enumerator for each call; the timestamp and flow direction are ignored,
    /// matching SupportsDateFilter being false.
    /// </summary>
    public IEnumerable<int> EnumerateIndices(byte[] data, int offset, int length, DateTime timestamp, Codec.FlowDirection direction, int packetNumber)
    {
        // State -2 marks an enumerator that has not yet been handed out. The given* fields keep
        // the arguments, and Bind copies them into the fields that MoveNext reads.
        return new DecodeEnumerator(-2) { givenPayload = data, givenStart = offset, givenLength = length, givenPacketNumber = packetNumber };
    }

    public bool SupportsDateFilter
    {
        get { return false; }
    }

    #endregion

    private sealed partial class DecodeEnumerator : IteratorBase<int>, IEnumerable<int>, IEnumerable, IEnumerator<int>, IDisposable, IEnumerator
    {
        internal byte[] payload, givenPayload, histogram;
        internal int start, givenStart, length, givenLength, packetNumber, givenPacketNumber, index;

        protected override void Bind() { payload = givenPayload; start = givenStart; length = givenLength; packetNumber = givenPacketNumber; }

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
                    // Only packets numbered below 2 are summarized; later packets yield nothing.
                    if (this.packetNumber >= 2)
                    {
                        return false;
                    }
                    this.histogram = new byte[64];
                    // At most 50 bytes are counted, and counting stops early at the end of the
                    // payload or at length.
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
            // After all 64 buckets have been visited, the histogram is released and the
            // enumeration ends.
            if (this.index >= this.histogram.Length)
            {
                this.histogram = null;
                return false;
            }
            // Shift binds before XOR, and the count is capped at 15 so that it fills only the low
            // four bits. For example, bucket 3 with 20 hits gives 48 ^ 15 = 63. A bucket with no
            // hits still yields index << 4.
            this.current = this.index << 4 ^ Math.Min(this.histogram[this.index], (byte)15);
            this.state = 1;
            return true;
        }
    }
}
