internal sealed partial class BitMaskSource : IIndexSource
{
  private byte[] rawData;

  public BitMaskSource()
  { }

  public string Name
  {
    get { return StringTable.aun(-1748562024); }
  }

  public string GetName() { return Name; }

  /// <summary>
  /// Copies the first bytes of the slice into rawData; each of their bits gives one index, set
  /// bits in the lower half and clear bits in the upper half of the vector.
  /// </summary>
  public System.Collections.Generic.IEnumerable<int> EnumerateIndices(byte[] data, int offset, int length, System.DateTime timestamp, Codec.FlowDirection direction, int packetNumber)
  {
    int half = Codec.CodecLimits.GetVectorSize() / 2;
    rawData = new byte[System.Math.Max(0, System.Math.Min(System.Math.Min(length, half / 8), data.Length - offset))];
    System.Array.Copy(data, offset, rawData, 0, rawData.Length);
    System.Collections.BitArray bits = new System.Collections.BitArray(rawData);
    for (int i = 0; i < bits.Length; i++)
      yield return bits[i] ? i : half + i;
  }

  public bool IsDefault
  {
    // This source is the default, unlike BoundedScanStrategy.
    get { return true; }
  }
}
