internal sealed partial class DelayedScanGenerator : IIndexSource
{
public DelayedScanGenerator()
    {
    }

public string Name
    {
        get { return StringTable.aun(-1748562817); }
    }

public System.Collections.Generic.IEnumerable<int> EnumerateIndices(byte[] data, int offset, int length, System.DateTime timestamp, Codec.FlowDirection direction, int orderNumber)
    {
        // Receives no direction or timestamp.
        return new DelayedIterator(-2) { data = data, offset = offset, length = length, orderNumber = orderNumber };
    }

public bool IsEnabled
    {
        // Always false, so this generator is off.
        get { return false; }
    }
}
