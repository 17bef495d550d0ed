internal sealed partial class HashWindowSource : IIndexSource
{
    readonly int maxSlots;

    readonly int slotExponent;

public HashWindowSource()
    {
        this.slotExponent = 3;
        // 1 << 3 is 8, below the cap of 10, so maxSlots is 8; the cap only takes effect once
        // slotExponent is 4 or more, where 16 becomes 10.
        this.maxSlots = System.Math.Min(1 << this.slotExponent, 10);
    }

public string Name
    {
        get { return StringTable.aun(-1748563044); }
    }

public string GetName()
    {
        return Name;
    }

/// <summary>
/// Reorders the arguments into GetIndices and drops the timestamp.
/// </summary>
public System.Collections.Generic.IEnumerable<int> EnumerateIndices(byte[] data, int offset, int length, System.DateTime timestamp, Codec.FlowDirection direction, int orderNumber)
    {
        return GetIndices(orderNumber, direction, data, offset, length);
    }

/// <summary>
/// Always reports disabled.
/// </summary>
public bool IsEnabled
    {
        get { return false; }
    }
}
