using System.Collections.Generic;

internal sealed partial class HashWindowSource : IIndexSource
{
    /// <summary>
    /// Emits one index per line feed that has a following byte, at most maxSlots, and only for
    /// passes 0 and 1.
    /// </summary>
    public IEnumerable<int> GetIndices(
        int pass,
        Codec.FlowDirection direction,
        byte[] data,
        int offset,
        int length)
    {
        if (pass >= 2)
            yield break;

        var slot = 0;
        for (
            var position = offset;
            position < offset + length - 1
            && position < data.Length - 1
            && slot < maxSlots;
            ++position)
        {
            if (data[position] != 0x0A)
                continue;

            // Shift binds looser than addition, so this is byte << (slotExponent + 1 + slot) << (1
            // + pass); each slot and pass therefore shifts further left.
            var index = (
                            data[position + 1] << slotExponent + 1 + slot
                            << 1 + pass)
                        % Codec.CodecLimits.GetIndexLimit();
            yield return index;
            ++slot;
        }
    }
}
