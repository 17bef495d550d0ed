internal sealed partial class HashWindowSource : IIndexSource
{
    readonly int maxSlots;

    readonly int slotExponent;

public HashWindowSource()
    {
        this.slotExponent = 3;
        // With exponent 3 this is min(8, 10), so 8 slots.
        this.maxSlots = System.Math.Min(1 << this.slotExponent, 10);
    }

public string Name
    {
        get { return StringTable.aun(-1748563044); }
    }

public System.Collections.Generic.IEnumerable<int> EnumerateIndices(byte[] data, int offset, int length, System.DateTime timestamp, Codec.FlowDirection direction, int orderNumber)
    {
        // -2 is passed as the enumerator's initial state; owner gives it access to maxSlots and
        // slotExponent.
        return new HashWindowEnumerator(-2) { owner = this, data = data, length = length, orderNumber = orderNumber };
    }

public bool IsEnabled
    {
        // Always false, so this source is off.
        get { return false; }
    }
}
