/*
 * For packet number 0 only, turns each of the first four payload bytes into a table index that
 * combines the byte's position with its low seven bits. EnumerateIndices hands the payload to an
 * iterator class; Bind copies the given values into working fields, and each MoveNext yields one
 * byte's index.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

internal sealed partial class BitmaskCodec : IIndexSource
{
    private int firstBits;
    private int secondBits;
    /// <summary>
    /// Entry n keeps the low n bits of a byte.
    /// </summary>
    private static readonly IReadOnlyList<byte> maskTable = new byte[] { 0, 1, 3, 7, 15, 31, 63, 127, 255 };

    public string GetName()
    {
        return StringTable.aun(-1748562175);
    }

    public bool IsDefault()
    {
        return false;
    }

    public BitmaskCodec()
    {
        this.firstBits = Math.Min(8, 7);
        // Subtraction binds tighter than the shift, so this is 1 << (10 - 7 - 1) = 4 bytes at
        // most.
        this.secondBits = 1 << 10 - this.firstBits - 1;
    }

    public IEnumerable<int> EnumerateIndices(byte[] readBytes, int offset, int remainingLength, DateTime time, Codec.FlowDirection direction, int packetNumber)
    {
        return new BitmaskCodec.ModuloIndexIterator(-2){givenOwner = this, givenPayload = readBytes, givenStart = offset, givenLength = remainingLength, givenPacketNumber = packetNumber};
    }

    private sealed partial class ModuloIndexIterator : IteratorBase<int>, IEnumerable<int>, IEnumerable, IEnumerator<int>, IDisposable, IEnumerator
    {
        internal BitmaskCodec owner, givenOwner;
        internal byte[] payload, givenPayload;
        internal int start, givenStart, length, givenLength, packetNumber, givenPacketNumber, index;

        protected override void Bind() { owner = givenOwner; payload = givenPayload; start = givenStart; length = givenLength; packetNumber = givenPacketNumber; }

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
            // State 0 starts at the first byte, state 1 resumes after a yielded value, and any
            // other state ends the sequence.
            switch (this.state)
            {
                case 0:
                    this.state = -1;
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
            // Stops at four bytes, the stated length or the buffer end, whichever comes first.
            if (this.index >= Math.Min(owner.secondBits, this.length))
            {
                return false;
            }
            if (this.start + this.index >= this.payload.Length)
            {
                return false;
            }
            // Example: byte 0xC5 at index 2 gives (2 << 7) + (0xC5 & 127) = 256 + 69 = 325 before
            // the modulo, since the position sits above the seven kept bits.
            this.current = ((this.index << owner.firstBits) + (this.payload[this.start + this.index] & BitmaskCodec.maskTable[owner.firstBits])) % Codec.CodecLimits.GetTableSize();
            this.state = 1;
            return true;
        }
    }
}
