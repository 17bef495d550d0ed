internal sealed partial class DelayedScanGenerator : IIndexSource
{
public DelayedScanGenerator()
    {
    }

/// <summary>
/// Name comes from the string table, and GetName returns that same value.
/// </summary>
public string Name
    {
        get { return StringTable.aun(-1748562817); }
    }

public string GetName()
    {
        return Name;
    }

/// <summary>
/// Forwards to GetIndices with orderNumber and direction first; the timestamp is dropped.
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
