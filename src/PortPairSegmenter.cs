/*
 * Maps each payload to a single index that counts how many 16-bit values it shares with the
 * previous payload. That index falls in one of nine regions chosen by the previous and current
 * flow direction. The segmenter keeps the previous call's value list and direction in its own
 * fields. Results therefore depend on the order in which payloads are passed in, and one instance
 * carries state from call to call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

internal sealed partial class PortPairSegmenter : IIndexSource
{
    private List<ushort> segmentPorts;
    private Codec.FlowDirection direction;
    /// <summary>
    /// One ninth of the codec index limit, the size of each of the nine regions.
    /// </summary>
    private int segmentSize;

    public PortPairSegmenter()
    {
        segmentPorts = new List<ushort>();
        direction = Codec.FlowDirection.Unknown;
        segmentSize = Codec.CodecLimits.GetIndexLimit() / 9;
    }

    public string GetLabel()
    {
        return StringTable.aun(-1748563763);
    }

    public string GetName()
    {
        return GetLabel();
    }

    public IEnumerable<int> EnumerateIndices(byte[] availableBytes, int startingOffset, int maxLength,
        DateTime timestamp, Codec.FlowDirection direction, int packetNumber)
    {
        return new SegmentEnumerator(-2)
        {
            givenOwner = this,
            givenPayload = availableBytes,
            givenStart = startingOffset,
            givenLength = maxLength,
            givenDirection = direction
        };
    }

    public bool IsDirectional()
    {
        return true;
    }

    /// <summary>
    /// Big-endian: bytes 0x01 and 0xBB give 443.
    /// </summary>
    private ushort CombinePorts(byte high, byte low)
    {
        return (ushort) ((high << 8) + low);
    }

    /// <summary>
    /// The previous direction, read from the direction field, picks a group of three regions at 0,
    /// 3 or 6. The current direction then picks a region inside it at 0, 1 or 2, and an unknown
    /// direction adds nothing. E.g. previous client-to-server and current server-to-client give 3 +
    /// 2 = 5 regions.
    /// </summary>
    private int ComputeDirectionOffset(Codec.FlowDirection first, Codec.FlowDirection second)
    {
        var offset = 0;
        if (direction == Codec.FlowDirection.ClientToServer)
        {
            offset += 3 * segmentSize;
        }
        else if (direction == Codec.FlowDirection.ServerToClient)
        {
            offset += 6 * segmentSize;
        }
        if (second == Codec.FlowDirection.ClientToServer)
        {
            offset += segmentSize;
        }
        else if (second == Codec.FlowDirection.ServerToClient)
        {
            offset += 2 * segmentSize;
        }
        return offset;
    }

    private sealed partial class SegmentEnumerator : IteratorBase<int>, IEnumerable<int>, IEnumerable, IEnumerator<int>, IDisposable, IEnumerator
    {
        internal PortPairSegmenter owner, givenOwner;
        internal byte[] payload, givenPayload;
        internal int start, givenStart, length, givenLength;
        internal Codec.FlowDirection direction, givenDirection;

        protected override void Bind() { owner = givenOwner; payload = givenPayload; start = givenStart; length = givenLength; direction = givenDirection; }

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
                    // Reads up to 16 whole byte pairs and stops when a pair would run past the
                    // payload or the requested length. E.g. length 5 gives two pairs, since 2 * 2
                    // + 1 = 5 is not below 5.
                    for (int i = 0; this.start + 2 * i + 1 < this.payload.Length && 2 * i + 1 < this.length && i < 16; i++)
                    {
                        ushort port = owner.CombinePorts(this.payload[this.start + i * 2], this.payload[this.start + i * 2 + 1]);
                        // Repeated values are kept once, so the match count is of distinct shared
                        // values.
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
                    // Matches are capped at segmentSize - 1 so the index stays within its region;
                    // e.g. a region offset of 5 * segmentSize plus 4 matches gives 5 * segmentSize
                    // + 4.
                    int result = owner.ComputeDirectionOffset(owner.direction, this.direction) + Math.Min(matches, owner.segmentSize - 1);
                    // The current list and direction replace the stored ones before the value is
                    // returned and become the baseline for the next payload.
                    owner.segmentPorts = ports;
                    owner.direction = this.direction;
                    this.current = result;
                    this.state = 1;
                    return true;
                }

                // One enumeration produces exactly one index.
                case 1:
                    this.state = -1;
                    return false;
            }
            return false;
        }
    }
}
