using FlowUtils;
using System;
using System.Collections.Generic;
using System.Linq;

internal sealed partial class KeyedBytesIndexer : IIndexSource
{
    private bool clientStored, clientCompared, serverStored, serverCompared;
    private readonly byte[] clientBytes = new byte[5], serverBytes = new byte[5];

    public string GetName() { return "KeyedBytesIndexer"; }

    /// <summary>
    /// How far apart two byte values are, kept below half the vector size.
    /// </summary>
    private int GetBoundedDistance(byte a, byte b)
    {
        return Math.Min(Math.Abs(a - b), Codec.CodecLimits.GetVectorSize() / 2 - 1);
    }

    /// <summary>
    /// Each direction remembers up to five bytes of its first packet and compares them with its
    /// second packet; after that it yields nothing.
    /// </summary>
    public IEnumerable<int> EnumerateIndices(byte[] payload, int index, int length, DateTime time, Codec.FlowDirection direction, int packetNumber)
    {
        if (direction == Codec.FlowDirection.ClientToServer)
        {
            if (!clientStored)
            {
                clientStored = true;
                // A payload of fewer than five bytes copies only what it has; the rest of the
                // buffer is left as it was.
                Array.Copy(payload, index, clientBytes, 0, Math.Min(5, length));
            }
            else if (!clientCompared)
            {
                clientCompared = true;
                for (int i = 0; i < 5 && i < length; i++)
                    yield return GetBoundedDistance(clientBytes[i], payload[index + i]);
            }
        }
        else if (direction == Codec.FlowDirection.ServerToClient)
        {
            if (!serverStored)
            {
                serverStored = true;
                Array.Copy(payload, index, serverBytes, 0, Math.Min(5, length));
            }
            else if (!serverCompared)
            {
                serverCompared = true;
                for (int i = 0; i < 5 && i < length; i++)
                    yield return Codec.CodecLimits.GetVectorSize() / 2 + GetBoundedDistance(serverBytes[i], payload[index + i]);
            }
        }
    }
}
