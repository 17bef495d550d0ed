using System;
using System.Collections.Generic;

internal sealed partial class SequenceIndexer : IIndexSource
{
    public SequenceIndexer()
    {
    }

    public string GetName()
    {
        return StringTable.aun(-1748563787);
    }

    public System.Collections.Generic.IEnumerable<int> EnumerateIndices(byte[] payload,
        int offset,
        int contiguousPayloadLength,
        DateTime timeStamp,
        Codec.FlowDirection endpointType,
        int numberOfBytesAlreadyDecoded)
    {
        // The -2 argument is passed through as the iterator's start state, and the fields hold the
        // arguments for lazy enumeration.
        return new SequenceIterator(-2)
        {
            zm = payload,
            zk = offset,
            zo = contiguousPayloadLength,
            zi = numberOfBytesAlreadyDecoded
        };
    }

    /// <summary>
    /// Always false, so indices from this source are never treated as confirmed.
    /// </summary>
    public bool IsConfirmed()
    {
        return false;
    }
}
