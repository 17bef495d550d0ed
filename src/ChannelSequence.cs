using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

internal sealed partial class ChannelSequence : IIndexSource
{
    /// <summary>
    /// Block sizes derived from the codec limit: two halves, plus a 1/512 block.
    /// </summary>
    private readonly int primaryBlockSize = Codec.CodecLimits.bim() / 2;
    private readonly int secondaryBlockSize = Codec.CodecLimits.bim() / 2;
    private readonly int smallBlockSize = Codec.CodecLimits.bim() / 512;

    public ChannelSequence()
    {
    }

    [SpecialName]
    public string GetLabel()
    {
        return StringTable.aun(-1748563139);
    }

    public IEnumerable<int> EnumerateIndices(
        byte[] availableBytes,
        int startingOffset,
        int maxLength,
        DateTime timestamp,
        Codec.FlowDirection direction,
        int parsedLength)
    {
        return new ChannelSequenceIterator(-2)
        {
            chv = this,
            chz = availableBytes,
            chu = startingOffset,
            cib = maxLength,
            chx = direction,
            chs = parsedLength
        };
    }

    [SpecialName]
    public bool IsDirectional()
    {
        return false;
    }
}
