internal sealed partial class DirectionalHasher : IIndexSource
{
    /// <summary>
    /// Both sizes come from the codec block size: the server base is half a block and a chunk is
    /// one thirty-second of a block, so 65536 gives 32768 and 2048.
    /// </summary>
    private int chunkSize;
    private int clientBase;
    private int serverBase;
    private bool clientDone;
    private bool serverDone;

    public DirectionalHasher()
    {
        clientBase = 0;
        serverBase = Codec.CodecLimits.GetBlockSize() / 2;
        chunkSize = Codec.CodecLimits.GetBlockSize() / 32;
        clientDone = false;
        serverDone = false;
    }

    public string Name => "DirectionalHasher";

    public string GetName() => Name;

    public System.Collections.Generic.IEnumerable<int> EnumerateIndices(byte[] data, int offset, int length, System.DateTime timestamp, Codec.FlowDirection direction, int packetNumber)
    {
        return GetIndices(packetNumber, direction, data, offset, length);
    }

    public bool IsDirectional => true;
}
