/*
 * Yields one index per packet: the payload length modulo the vector size, whatever the bytes, time
 * or direction.
 */
using FlowUtils;
using System;
using System.Collections.Generic;

internal sealed class HashIndexer : IIndexSource
{
    public string GetName() { return "HashIndexer"; }

    public IEnumerable<int> EnumerateIndices(byte[] payload, int index, int length, DateTime time, Codec.FlowDirection direction, int packetNumber)
    {
        yield return length % Codec.CodecLimits.GetVectorSize();
    }
}
