using System.Collections.Generic;

internal sealed partial class DelayedScanGenerator : IIndexSource
{
    public IEnumerable<int> GetIndices(
        int pass,
        Codec.FlowDirection direction,
        byte[] data,
        int offset,
        int length)
    {
        if (pass >= 4)
            yield break;

        var exponent = 6;
        var lastSeen = new int[256];
        // int.MinValue makes the first sighting overflow to a negative distance, so a byte only
        // counts once it repeats.
        for (var i = 0; i < lastSeen.Length; ++i)
            lastSeen[i] = int.MinValue;

        for (
            var i = 0;
            i < length
            && offset + i < data.Length
            && i < 32;
            ++i)
        {
            var value = data[offset + i];
            var distance = offset + i - lastSeen[value];
            // Distances 1 to 16 map to low nibble 0 to 15, e.g. a byte repeated 3 positions later
            // gives (hash << 4) + 2.
            if (distance > 0 && distance < 17)
            {
                var hash = HashHelper.ModReduce(
                    data[offset + i],
                    exponent);
                yield return
                    (hash << 4) + distance - 1;
            }

            lastSeen[value] = offset + i;
        }

        lastSeen = null;
    }
}
