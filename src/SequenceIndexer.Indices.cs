/*
 * For packet numbers below 3, yields each of the first 50 bytes in the given range, taken modulo
 * the codec's vector size, as an index.
 */
using FlowUtils;
using System;
using System.Collections.Generic;

internal sealed partial class SequenceIndexer : IIndexSource
{
    public IEnumerable<int> EnumerateIndices(byte[] payload, int index, int length, DateTime time, Codec.FlowDirection direction, int packetNumber)
    {
        if (packetNumber < 3)
        {
            for (int i = index; i < index + length && i < payload.Length && i < index + 50; i++)
                yield return payload[i] % Codec.CodecLimits.GetVectorSize();
        }
    }
}
