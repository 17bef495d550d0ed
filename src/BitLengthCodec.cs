/*
 * Splits the start of each packet numbered below 4 into fixed-width bit blocks and yields each
 * block's value as a vector index. The width, 2 to 16 bits, is fixed at construction and appended
 * to the name.
 */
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

    /// <summary>
    /// Reads the first 16 blocks of bitLength bits, most significant bit first, of the first four
    /// packets; each block's value, folded into the vector, is one index.
    /// </summary>
    public IEnumerable<int> EnumerateIndices(byte[] readBytes, int offset, int remainingLength,
        DateTime time, Codec.FlowDirection direction, int packetNumber)
    {
        if (packetNumber >= 4)
            yield break;
        // Example: 5 bytes at width 12 give 40 bits, so 3 blocks are read, since a fourth would
        // need 48.
        int bitCount = Math.Min(remainingLength, readBytes.Length - offset) * 8;
        for (int block = 0; block < 16 && (block + 1) * this.bitLength <= bitCount; block++)
        {
            int value = 0;
            for (int bit = block * this.bitLength; bit < (block + 1) * this.bitLength; bit++)
                value = value << 1 | readBytes[offset + bit / 8] >> 7 - bit % 8 & 1;
            yield return value % Codec.CodecLimits.GetVectorSize();
        }
    }

    public BitLengthCodec(int bitsInAIntegerGreatEnoughToHoldTheseValues)
    {
        if (bitsInAIntegerGreatEnoughToHoldTheseValues < 2 || bitsInAIntegerGreatEnoughToHoldTheseValues > 16)
            throw new ArgumentOutOfRangeException(StringTable.aun(-1748565699), StringTable.aun(-1748565760));

        this.bitLength = bitsInAIntegerGreatEnoughToHoldTheseValues;
    }
}
