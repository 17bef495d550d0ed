using System.Collections.Generic;

internal sealed partial class FrequencyCounter : IIndexSource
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

        byte mask;
        // Any direction other than the two known ones yields no indices.
        if (direction == Codec.FlowDirection.ClientToServer)
            mask = 0x8;
        else if (direction == Codec.FlowDirection.ServerToClient)
            mask = 0x0;
        else
            yield break;

        // At most 8 bytes are counted, so each count stays between 0 and 8 and never wraps the
        // byte.
        var counts = new byte[64];
        for (
            var i = 0;
            i < 8
            && i + offset < data.Length
            && i < length;
            ++i)
        {
            var bucket = HashHelper.ModReduce(
                data[offset + i],
                6);
            ++counts[bucket];
        }

        // Always yields 64 indices, one per bucket, including empty buckets.
        for (var i = 0; i < counts.Length; ++i)
            yield return
                (i << 4)
                ^ mask
                ^ counts[i];

        counts = null;
    }
}
