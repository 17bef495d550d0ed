using System;
using System.Collections;
using System.Collections.Generic;

internal sealed partial class BitIndexSource : IIndexSource
{
    public IEnumerable<int> GetIndices(
        int pass,
        Codec.FlowDirection direction,
        byte[] data,
        int offset,
        int length)
    {
        if (pass >= 2)
            yield break;

        // The chunk is capped by length, maxBytes and the bytes left after offset; an offset
        // past the end yields nothing.
        var chunk = new byte[
            Math.Max(
                0,
                Math.Min(
                    Math.Min(
                        length,
                        maxBytes),
                    data.Length - offset))];
        if (chunk.Length == 0)
            yield break;

        Array.Copy(
            data,
            offset,
            chunk,
            0,
            chunk.Length);
        // BitArray numbers bits from the least significant bit of the first byte, so bit 9 is bit
        // 1 of the second byte.
        var bits = new BitArray(chunk);
        // Each bit yields exactly one index: set bits go to the startOffset range and clear bits
        // to the quarterChunk range, shifted per pass by halfChunk.
        for (var bit = 0; bit < bits.Length; ++bit)
            if (bits[bit])
                yield return
                    pass * halfChunk
                    + startOffset
                    + bit;
            else
                yield return
                    pass * halfChunk
                    + quarterChunk
                    + bit;

        bits = null;
    }
}
