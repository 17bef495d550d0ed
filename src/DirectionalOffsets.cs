/*
 * Maps the first bytes of each of a flow's first four packets to index values, in a space of half
 * a codec block per direction. The constructor derives the region sizes once from
 * Codec.CodecLimits.GetBlockSize. Each EnumerateIndices call creates an iterator that reads those
 * sizes through its owner, and the values are computed lazily in MoveNext.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

internal sealed partial class DirectionalOffsets : IIndexSource
{
    #region members

    private readonly int origin;
    private readonly int halfSize;
    private readonly int quarterSize;
    private readonly int smallSize;

    #endregion

    #region Constructors

    public DirectionalOffsets()
    {
        origin = 0;
        // With a block size of 65,536, halfSize is 32,768, quarterSize is 8,192 and smallSize is
        // 512. When the divisions are exact, smallSize * 16 equals quarterSize.
        halfSize = Codec.CodecLimits.GetBlockSize() / 2;
        quarterSize = halfSize / 4;
        smallSize = quarterSize / 16;
    }

    #endregion Constructors

    #region IIndexSource Members

    public string Name
    {
        get { return StringTable.Get(-1748562812); }
    }

    public string GetName()
    {
        return Name;
    }

    /// <summary>
    /// Each call builds a new iterator that reads this instance's sizes and the given flow
    /// direction and packet number.
    /// </summary>
    public IEnumerable<int> EnumerateIndices(byte[] data, int offset, int length, DateTime timestamp, Codec.FlowDirection direction, int packetNumber)
    {
        // length and direction are set directly on the iterator, while the payload, start and
        // packet number are copied from the given* fields in Bind.
        return new DirectionalOffsetIterator(-2) { owner = this, givenPayload = data, givenStart = offset, length = length, direction = direction, givenPacketNumber = packetNumber };
    }

    public bool SupportsDateFilter
    {
        get { return false; }
    }

    #endregion IIndexSource Members

    private sealed partial class DirectionalOffsetIterator : IteratorBase<int>, IEnumerable<int>, IEnumerable, IEnumerator<int>, IDisposable, IEnumerator
    {
        internal DirectionalOffsets owner;
        internal byte[] payload, givenPayload;
        internal int start, givenStart, length, packetNumber, givenPacketNumber, baseOffset, index;
        internal Codec.FlowDirection direction;

        protected override void Bind() { payload = givenPayload; start = givenStart; packetNumber = givenPacketNumber; }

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
                    // Packets numbered 4 or more yield nothing. For packets 0 to 3, the packet's
                    // quarter lies inside its direction's half.
                    if (this.packetNumber >= 4)
                    {
                        return false;
                    }
                    // Client-to-server values start at origin and server-to-client values start at
                    // halfSize; any other direction yields nothing.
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
            // Enumeration stops at the end of length, after smallSize byte positions, or at the
            // end of the payload, whichever comes first.
            if (this.index >= this.length || this.index >= owner.smallSize || this.start + this.index >= this.payload.Length)
            {
                return false;
            }
            // Each byte position gets a stride of 16. With a block size of 65,536,
            // server-to-client packet 2 at byte 5 gives 32,768 + 16,384 + 80, plus the folded
            // byte.
            this.current = this.baseOffset + owner.quarterSize * this.packetNumber + this.index * 16 + HashHelper.FoldNibble(this.payload[this.start + this.index]);
            this.state = 1;
            return true;
        }
    }
}
