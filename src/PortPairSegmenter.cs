using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

internal sealed partial class PortPairSegmenter : IIndexSource
{
    private List<ushort> segmentPorts;
    private Codec.FlowDirection direction;
    private int segmentSize;

    public PortPairSegmenter()
    {
        segmentPorts = new List<ushort>();
        direction = Codec.FlowDirection.Unknown;
        // The index space is split into nine equal segments: three for the stored direction times
        // three for the second direction.
        segmentSize = Codec.CodecLimits.bim() / 9;
    }

    [SpecialName]
    public string GetLabel()
    {
        return StringTable.aun(-1748563763);
    }

    public IEnumerable<int> EnumerateIndices(byte[] availableBytes, int startingOffset, int maxLength,
        DateTime timestamp, Codec.FlowDirection direction, int parsedLength)
    {
        return new SegmentEnumerator(-2)
        {
            cfs = this,
            cfu = availableBytes,
            cfw = startingOffset,
            cfy = maxLength,
            cga = direction
        };
    }

    [SpecialName]
    public bool IsDirectional()
    {
        return true;
    }

    private ushort CombinePorts(byte high, byte low)
    {
        // Big-endian join: high 0x01 and low 0xBB give 0x01BB = 443.
        return (ushort) ((high << 8) + low);
    }

    /// <summary>
    /// The first argument is unused; the field "direction" selects the block. Example with
    /// segmentSize 100: field ClientToServer and second ServerToClient gives 300 + 200 = 500. An
    /// Unknown direction adds 0 for that component.
    /// </summary>
    private int ComputeDirectionOffset(Codec.FlowDirection first, Codec.FlowDirection second)
    {
        var num = 0;
        if (direction == Codec.FlowDirection.ClientToServer)
        {
            num += 3 * segmentSize;
        }
        else if (direction == Codec.FlowDirection.ServerToClient)
        {
            num += 6 * segmentSize;
        }
        if (second == Codec.FlowDirection.ClientToServer)
        {
            num += segmentSize;
        }
        else if (second == Codec.FlowDirection.ServerToClient)
        {
            num += 2 * segmentSize;
        }
        return num;
    }
}
