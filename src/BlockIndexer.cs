/*
 * For each packet numbered below 8, maps up to 100 payload bytes from index to vector indices.
 * Client-to-server bytes land in the lower half of the vector and server-to-client bytes in the
 * upper half; any other direction yields nothing.
 */
using FlowUtils;
using System;
using System.Collections.Generic;

internal sealed partial class BlockIndexer : IIndexSource
{
    private readonly int halfBlock = Codec.CodecLimits.GetVectorSize() / 2;
    private readonly int halfStep = Codec.CodecLimits.GetVectorSize() / 2;

    public string GetName() { return "BlockIndexer"; }

    public IEnumerable<int> EnumerateIndices(byte[] payload, int index, int length, DateTime time, Codec.FlowDirection direction, int packetNumber)
    {
        if (packetNumber < 8)
        {
            // Stops at the first of three bounds: length, the payload's end, or 100 bytes. For
            // example, with a vector size of 64, byte 70 gives 6 from the client and 38 from the
            // server.
            for (int i = index; i < index + length && i < payload.Length && i < index + 100; i++)
            {
                if (direction == Codec.FlowDirection.ClientToServer)
                    yield return payload[i] % halfBlock;
                else if (direction == Codec.FlowDirection.ServerToClient)
                    yield return payload[i] % halfBlock + halfStep;
            }
        }
    }
}
