using System;
using System.Collections.Generic;

internal sealed partial class BitmaskCodec : IIndexSource
{
    private int firstBits;
    private int secondBits;
    private static readonly IReadOnlyList<byte> maskTable = new byte[] { 0, 1, 3, 7, 15, 31, 63, 127, 255 };

    public string GetName()
    {
        return StringTable.aun(-1748562175);
    }

    public bool IsDefault()
    {
        return false;
    }

    /// <summary>
    /// firstBits is 7. secondBits = 1 &lt;&lt; (10 - 7 - 1) = 4, because subtraction binds tighter
    /// than the shift.
    /// </summary>
    public BitmaskCodec()
    {
        this.firstBits = Math.Min(8, 7);
        this.secondBits = 1 << 10 - this.firstBits - 1;
    }

    /// <summary>
    /// Iteration is lazy. The iterator keeps the buffer reference, so the bytes must not change
    /// while it is enumerated.
    /// </summary>
    public IEnumerable<int> EnumerateIndices(byte[] readBytes, int offset, int remainingLength, DateTime time, Codec.FlowDirection direction, int linkType)
    {
        return new BitmaskCodec.ModuloIndexIterator(-2){cwb = this, cwd = readBytes, cwf = offset, cwh = remainingLength, cwa = linkType};
    }
}
