/*
 * Turns the first server-to-client payload of each instance into bit indices. It uses at most a
 * sixteenth of the vector size in bytes. Each set bit i yields i, and each clear bit yields half
 * the vector size plus i.
 */
using FlowUtils;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

internal sealed partial class ServerClientIndexer : IIndexSource
{
    private bool serverHandled;
    private readonly int maxLength = Codec.CodecLimits.GetVectorSize() / 16;
    private readonly int setBitBase = 0;
    private readonly int clearBitBase = Codec.CodecLimits.GetVectorSize() / 2;

    public string GetName() { return "ServerClientIndexer"; }

    public IEnumerable<int> EnumerateIndices(byte[] payload, int index, int length, DateTime time, Codec.FlowDirection direction, int packetNumber)
    {
        if (!serverHandled && direction == Codec.FlowDirection.ServerToClient)
        {
            // The flag is set only once enumeration starts, so a call whose result is never
            // enumerated leaves the next server packet eligible.
            serverHandled = true;
            byte[] data = new byte[Math.Min(Math.Min(length, maxLength), payload.Length - index)];
            Array.Copy(payload, index, data, 0, data.Length);
            // BitArray takes each byte's least significant bit first, so byte 0x01 yields 0 for
            // bit 0, then half + 1 for bit 1.
            BitArray bits = new BitArray(data);
            for (int i = 0; i < bits.Length; i++)
            {
                if (bits[i])
                    yield return setBitBase + i;
                else
                    yield return clearBitBase + i;
            }
        }
    }
}
