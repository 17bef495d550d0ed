internal sealed partial class BitIndexSource : IIndexSource
{
    readonly int maxBytes;

    readonly int startOffset;

    readonly int quarterChunk;

    readonly int halfChunk;

/// <summary>
/// Every size is read from the codec's index limit when the instance is built, and startOffset is
/// fixed at zero.
/// </summary>
public BitIndexSource()
    {
        this.startOffset = 0;
        // With GetIndexLimit() 1024 these give 256, 512 and 32; integer division rounds down.
        this.quarterChunk = Codec.CodecLimits.GetIndexLimit()/4;
        this.halfChunk = Codec.CodecLimits.GetIndexLimit()/2;
        this.maxBytes = Codec.CodecLimits.GetIndexLimit()/32;
    }

public string Name
    {
        get { return StringTable.aun(-1748563298); }
    }

/// <summary>
/// Gives the same value as the Name property.
/// </summary>
public string GetName()
    {
        return Name;
    }

/// <summary>
/// Forwards to GetIndices with orderNumber and direction moved to the front; the timestamp is not
/// passed on.
/// </summary>
public System.Collections.Generic.IEnumerable<int> EnumerateIndices(byte[] data, int offset, int length, System.DateTime timestamp, Codec.FlowDirection direction, int orderNumber)
    {
        return GetIndices(orderNumber, direction, data, offset, length);
    }

/// <summary>
/// Returns false no matter what state the instance is in.
/// </summary>
public bool IsEnabled
    {
        get { return false; }
    }
}
