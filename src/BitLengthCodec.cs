using System;
using System.Collections.Generic;

internal sealed partial class BitLengthCodec : IIndexSource
{
    #region Fields
    private readonly int bitLength;
    #endregion

    public string GetName()
    {
        return string.Concat(StringTable.aun(-1748565653), this.bitLength.ToString());
    }

    public bool IsDefault()
    {
        return false;
    }

    public IEnumerable<int> EnumerateIndices(byte[] readBytes, int offset, int remainingLength,
        DateTime time, Codec.FlowDirection direction, int linkType)
    {
        return new BitLengthCodec.NibbleBlockIterator(-2){cys = this, cyr = readBytes, cyp = offset, cyn = linkType};
    }

    /// <summary>
    /// Only widths from 2 to 16 bits are accepted.
    /// </summary>
    public BitLengthCodec(int bitsInAIntegerGreatEnoughToHoldTheseValues)
    {
        if (bitsInAIntegerGreatEnoughToHoldTheseValues < 2 || bitsInAIntegerGreatEnoughToHoldTheseValues > 16)
            throw new ArgumentOutOfRangeException(StringTable.aun(-1748565699), StringTable.aun(-1748565760));

        this.bitLength = bitsInAIntegerGreatEnoughToHoldTheseValues;
    }
}
