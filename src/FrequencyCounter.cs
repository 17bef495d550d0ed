internal sealed partial class FrequencyCounter : IIndexSource
{
public FrequencyCounter()
    {
    }

/// <summary>
/// Name is read from the string table, and GetName simply returns it.
/// </summary>
public string Name
    {
        get { return StringTable.aun(-1748562653); }
    }

public string GetName()
    {
        return Name;
    }

/// <summary>
/// Hands the arguments to GetIndices, reordered, without the timestamp.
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
