using System;
using System.Collections.Generic;

internal sealed partial class ByteHistogramSequence: IIndexSource {
  public ByteHistogramSequence() {
  }
  
  public string Name {
    get {
      return StringTable.Get(-1748562456);
    }
  }
  
  public string GetName() {
    return Name;
  }
  
  /// <summary>
  /// The values of the first 16 bytes of the first two packets, in one 256-value band per packet
  /// and direction. Timestamp is not read. Data is only read when the result is enumerated.
  /// </summary>
  public IEnumerable<int> EnumerateIndices(byte[] data, int offset, int count, DateTime timestamp, Codec.FlowDirection direction, int packetNumber) {
    if(packetNumber >= 2)
      yield break;
    int band = packetNumber * 512 + (direction == Codec.FlowDirection.ServerToClient ? 256 : 0);
    for(int i = 0; i < count && i < 16 && offset + i < data.Length; i++)
      yield return band + data[offset + i];
  }
  
  public bool CanSplit {
    get {
      return false;
    }
  }
}
