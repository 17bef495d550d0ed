using System;
using System.Collections.Generic;

internal sealed partial class ByteLogSlicer: IIndexSource {
  /// <summary>
  /// Base-2 logarithm of the maximum segment size, truncated: 1500 gives 10.
  /// </summary>
  private readonly int bitCount = (int)Math.Log((double)Codec.CodecLimits.GetMaxSegmentSize(), 2d);
  
  public ByteLogSlicer() {
  }
  
  public string Name {
    get {
      return StringTable.Get(-1748563880);
    }
  }
  
  public string GetName() {
    return Name;
  }
  
  /// <summary>
  /// Hashes the first 1, 2, 4, ... bytes of the first two packets, one bin of bitCount bits per
  /// slice. Direction and timestamp are not read. Data is only read when the result is enumerated.
  /// </summary>
  public IEnumerable<int> EnumerateIndices(byte[] data, int offset, int count, DateTime timestamp, Codec.FlowDirection direction, int packetNumber) {
    if(packetNumber >= 2)
      yield break;
    for(int slice = 0; slice < bitCount && 1 << slice <= count && offset + (1 << slice) <= data.Length; slice++)
      yield return HashHelper.ModReduce(HashHelper.HashRange(data, offset, 1 << slice), bitCount);
  }
  
  public bool CanSplit {
    get {
      return false;
    }
  }
}
