internal sealed partial class BoundedScanStrategy : IIndexSource
{
  private readonly int pipeSizeMin;
  private readonly int pipeSizeStart;
  private readonly int pipeSizeMax;

  /// <summary>
  /// All bounds come from CodecLimits.GetIndexLimit(). For example, a value of 64 gives a maximum
  /// of 32 and a minimum of 2, and the start is always 0.
  /// </summary>
  public BoundedScanStrategy()
  {
    pipeSizeStart = 0;
    pipeSizeMax = Codec.CodecLimits.GetIndexLimit() / 2;
    pipeSizeMin = Codec.CodecLimits.GetIndexLimit() / 32;
  }

  public string Name
  {
    get { return StringTable.aun(-1748562608); }
  }

  public string GetName() { return Name; }

  /// <summary>
  /// Scans at most pipeSizeMin bytes of every packet; each byte takes 16 slots for its folded
  /// nibble, from pipeSizeStart for client-to-server and from pipeSizeMax for server-to-client.
  /// </summary>
  public System.Collections.Generic.IEnumerable<int> EnumerateIndices(byte[] data, int offset, int length, System.DateTime timestamp, Codec.FlowDirection direction, int packetNumber)
  {
    int start = direction == Codec.FlowDirection.ServerToClient ? pipeSizeMax : pipeSizeStart;
    for (int i = 0; i < length && i < pipeSizeMin && offset + i < data.Length; i++)
      yield return start + i * 16 + HashHelper.FoldNibble(data[offset + i]);
  }

  public bool IsDefault
  {
    get { return false; }
  }
}
