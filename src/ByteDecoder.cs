using System;
using System.Collections.Generic;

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

    /// <summary>
    /// Returns a lazy iterator. Time and direction are not passed on to it.
    /// </summary>
    public IEnumerable<int> EnumerateIndices(byte[] readBytes, int offset, int remainingLength,
        DateTime time, Codec.FlowDirection direction, int linkType)
    {
        return new ByteDecoder.HalfByteIterator(-2){cxq = readBytes, cxo = offset, cxs = remainingLength, cxm = linkType};
    }
}
