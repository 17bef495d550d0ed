using System;
using System.Collections.Generic;

internal sealed partial class LinearTimeSlicer: IIndexSource {
  public LinearTimeSlicer() {
  }
  
  public string Name {
    get {
      return StringTable.Get(-1748563274);
    }
  }
  
  public string GetName() {
    return Name;
  }
  
  /// <summary>
  /// Hashes the leading word of the first four packets (up to 16 printable, non-space ASCII bytes,
  /// such as a command or a version), server-to-client words in the upper half. Timestamp is not
  /// read. Data is only read when the result is enumerated.
  /// </summary>
  public IEnumerable<int> EnumerateIndices(byte[] data, int offset, int count, DateTime timestamp, Codec.FlowDirection direction, int packetNumber) {
    if(packetNumber >= 4)
      yield break;
    int length = 0;
    while(length < count && length < 16 && offset + length < data.Length && data[offset + length] > 0x20 && data[offset + length] < 0x7F)
      length++;
    yield return (direction == Codec.FlowDirection.ServerToClient ? Codec.CodecLimits.GetVectorSize() / 2 : 0) + HashHelper.ModReduce(HashHelper.HashRange(data, offset, length), 9);
  }
  
  public bool CanSplit {
    get {
      return false;
    }
  }
}
