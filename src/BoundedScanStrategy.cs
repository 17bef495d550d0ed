internal sealed partial class BoundedScanStrategy : IIndexSource
{
  private readonly int maxBytes;
  private readonly int clientBase;
  private readonly int serverBase;

  /// <summary>
  /// All bounds come from CodecLimits.GetIndexLimit(). For example, a value of 64 gives a server
  /// base of 32 and at most 2 bytes, and the client base is always 0.
  /// </summary>
  public BoundedScanStrategy()
  {
    clientBase = 0;
    serverBase = Codec.CodecLimits.GetIndexLimit() / 2;
    maxBytes = Codec.CodecLimits.GetIndexLimit() / 32;
  }

  public string Name
  {
    get { return StringTable.aun(-1748562608); }
  }

  public string GetName() { return Name; }

  /// <summary>
  /// Scans at most maxBytes bytes of every packet; each byte takes 16 slots for its folded
  /// nibble, from clientBase for client-to-server and from serverBase for server-to-client.
  /// </summary>
  public System.Collections.Generic.IEnumerable<int> EnumerateIndices(byte[] data, int offset, int length, System.DateTime timestamp, Codec.FlowDirection direction, int packetNumber)
  {
    int start = direction == Codec.FlowDirection.ServerToClient ? serverBase : clientBase;
    for (int i = 0; i < length && i < maxBytes && offset + i < data.Length; i++)
      yield return start + i * 16 + HashHelper.FoldNibble(data[offset + i]);
  }

  public bool IsDefault
  {
    get { return false; }
  }
}
