internal sealed partial class BitMaskSource : IIndexSource
{
  private byte[] rawData;

  public BitMaskSource()
  { }

  public string Name
  {
    get { return StringTable.aun(-1748562024); }
  }

  public bool IsDefault
  {
    // This source is the default, unlike BoundedScanStrategy.
    get { return true; }
  }
}
