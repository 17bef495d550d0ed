/*
 * Turns the first bytes of a payload into table indices, one per byte, and does so only for
 * packets numbered below 3. EnumerateIndices packs its arguments into a lazy iterator, and Bind
 * copies them into working fields. Each MoveNext then reads the next byte and adds a shift based
 * on its position. Server-to-client bytes are also offset by secondaryBlockSize, and the sum is
 * reduced modulo the codec table size.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

internal sealed partial class ChannelSequence : IIndexSource
{
    private readonly int primaryBlockSize = Codec.CodecLimits.GetIndexLimit() / 2;
    private readonly int secondaryBlockSize = Codec.CodecLimits.GetIndexLimit() / 2;
    /// <summary>
    /// At 1 or below no shift is applied, which happens whenever the index limit is under 1024,
    /// because the integer division then gives 0 or 1.
    /// </summary>
    private readonly int smallBlockSize = Codec.CodecLimits.GetIndexLimit() / 512;

    public ChannelSequence()
    {
    }

    public string GetLabel()
    {
        return StringTable.aun(-1748563139);
    }

    public string GetName()
    {
        return GetLabel();
    }

    public IEnumerable<int> EnumerateIndices(
        byte[] availableBytes,
        int startingOffset,
        int maxLength,
        DateTime timestamp,
        Codec.FlowDirection direction,
        int packetNumber)
    {
        // The given* fields hold the arguments until Bind copies them; the timestamp is not passed
        // on.
        return new ChannelSequenceIterator(-2)
        {
            givenOwner = this,
            givenPayload = availableBytes,
            givenStart = startingOffset,
            givenLength = maxLength,
            givenDirection = direction,
            givenPacketNumber = packetNumber
        };
    }

    public bool IsDirectional()
    {
        return false;
    }

    private sealed partial class ChannelSequenceIterator : IteratorBase<int>, IEnumerable<int>, IEnumerable, IEnumerator<int>, IDisposable, IEnumerator
    {
        internal ChannelSequence owner, givenOwner;
        internal byte[] payload, givenPayload;
        internal int start, givenStart, length, givenLength, packetNumber, givenPacketNumber, index;
        internal Codec.FlowDirection direction, givenDirection;

        protected override void Bind() { owner = givenOwner; payload = givenPayload; start = givenStart; length = givenLength; direction = givenDirection; packetNumber = givenPacketNumber; }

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
                // On the first step, packet numbers 3 and above produce no indices at all.
                case 0:
                    this.state = -1;
                    if (this.packetNumber >= 3)
                    {
                        return false;
                    }
                    this.index = this.start;
                    break;

                // States 1 and 2 mean a value was just returned, so the scan resumes at the next
                // byte.
                case 1:
                case 2:
                    this.state = -1;
                    this.index++;
                    break;

                default:
                    return false;
            }
            // The scan stops at the end of the requested range, at the end of the payload or after
            // ten bytes, whichever comes first.
            for (; this.index < this.start + this.length && this.index < this.payload.Length && this.index < this.start + 10; this.index++)
            {
                int shift = 0;
                if (owner.smallBlockSize > 1)
                {
                    // The remainder is taken before the shift, so the byte's offset within a
                    // repeating block of smallBlockSize positions selects a multiple of 256. E.g.
                    // with smallBlockSize 4, offset 5 gets 1 << 8 = 256, and a byte value 16 then
                    // gives 272 before the modulo.
                    shift = (this.index - this.start) % owner.smallBlockSize << 8;
                }
                // With a direction other than these two, no byte yields a value, so the call ends
                // with no indices.
                if (this.direction == Codec.FlowDirection.ClientToServer)
                {
                    this.current = (this.payload[this.index] + shift) % Codec.CodecLimits.GetTableSize();
                    this.state = 1;
                    return true;
                }
                if (this.direction == Codec.FlowDirection.ServerToClient)
                {
                    this.current = (this.payload[this.index] + shift + owner.secondaryBlockSize) % Codec.CodecLimits.GetTableSize();
                    this.state = 2;
                    return true;
                }
            }
            return false;
        }
    }
}
