using System;
using System.Collections.Generic;

internal sealed partial class ChunkedDecoder : IIndexSource
{
    #region IFileFormat Members
    public string Name
    {
        get { return StringTable.Get(-1748563353); }
    }

    /// <summary>
    /// Returns a fresh enumerator for each call; the date filter and flow direction are ignored,
    /// matching SupportsDateFilter being false.
    /// </summary>
    public IEnumerable<int> EnumerateIndices(byte[] data, int Offset, int Length, DateTime minDateFilter, Codec.FlowDirection DataType, int pauseOffset)
    {
        return new DecodeEnumerator(-2) { data = data, offset = Offset, count = Length, seed = pauseOffset };
    }

    public bool SupportsDateFilter
    {
        get { return false; }
    }

    #endregion
}
