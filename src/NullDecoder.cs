/*
 * For packet numbers below 4, reads overlapping byte pairs of the payload as 16-bit values and
 * yields each reduced to the codec's hash-bit range.
 */
using FlowUtils;
using System;
using System.Collections.Generic;

internal sealed class NullDecoder : IIndexSource
{
    public string GetName() { return "NullDecoder"; }

    public IEnumerable<int> EnumerateIndices(byte[] payload, int index, int length, DateTime time, Codec.FlowDirection direction, int packetNumber)
    {
        if (packetNumber < 4)
        {
            // Each step joins byte i-1 and byte i, so 0x12 then 0x34 gives 0x1234; it stops at the
            // payload end, the given length or 16 pairs.
            for (int i = 1; index + i < payload.Length && i < length && i < 17; i++)
            {
                int value = payload[index + i - 1];
                value <<= 8;
                value += payload[index + i];
                yield return HashHelper.ModReduce(value, Codec.CodecLimits.GetHashBits());
            }
        }
    }
}
