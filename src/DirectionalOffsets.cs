using System;
using System.Collections.Generic;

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
        // The three sizes each derive from the previous: half the codec block, a quarter of that,
        // and a sixteenth of that. For a 65,536-byte block they are 32,768, 8,192 and 512.
        halfSize = Codec.CodecLimits.GetBlockSize() / 2;
        quarterSize = halfSize / 4;
        smallSize = quarterSize / 16;
    }

    #endregion Constructors

    #region IFileFormat Members

    public string Name
    {
        get { return StringTable.Get(-1748562812); }
    }

    /// <summary>
    /// Each call builds a new iterator that reads this instance's sizes and the given flow
    /// direction and pause offset.
    /// </summary>
    public IEnumerable<int> EnumerateIndices(byte[] data, int Offset, int Length, DateTime minDateFilter, Codec.FlowDirection DataType, int pauseOffset)
    {
        return new DirectionalOffsetIterator(-2) { owner = this, data = data, offset = Offset, length = Length, direction = DataType, pauseOffset = pauseOffset };
    }

    public bool SupportsDateFilter
    {
        get { return false; }
    }

    #endregion IFileFormat Members
}
