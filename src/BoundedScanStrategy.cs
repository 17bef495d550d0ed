internal sealed partial class BoundedScanStrategy : IIndexSource
{
  private readonly int pipeSizeMin;
  private readonly int pipeSizeStart;
  private readonly int pipeSizeMax;

  /// <summary>
  /// All bounds come from CodecLimits.bim(). For example, a value of 64 gives a maximum of 32 and a
  /// minimum of 2, and the start is always 0.
  /// </summary>
  public BoundedScanStrategy()
  {
    pipeSizeStart = 0;
    pipeSizeMax = Codec.CodecLimits.bim() / 2;
    pipeSizeMin = Codec.CodecLimits.bim() / 32;
  }

  public string Name
  {
    get { return StringTable.aun(-1748562608); }
  }

  public bool IsDefault
  {
    get { return false; }
  }
}
