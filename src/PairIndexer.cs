/*
 * Only for packets numbered below 2, maps up to a quarter of the vector size of payload bytes to
 * indices.
 */
using FlowUtils;
using System;
using System.Collections.Generic;
using System.Linq;

internal sealed partial class PairIndexer : IIndexSource
{
    private readonly int quarterStep = Codec.CodecLimits.GetVectorSize() / 4;
    private readonly int halfStep = Codec.CodecLimits.GetVectorSize() / 2;

    public string GetName() { return "PairIndexer"; }

    public IEnumerable<int> EnumerateIndices(byte[] payload, int index, int length, DateTime time, Codec.FlowDirection direction, int packetNumber)
    {
        if (packetNumber < 2)
        {
            for (int i = 0; i < Math.Min(quarterStep, length) && index + i < payload.Length; i++)
                yield return (packetNumber * halfStep + i * 16 + HashHelper.FoldNibble(payload[index + i])) % Codec.CodecLimits.GetVectorSize();
        }
    }
}
