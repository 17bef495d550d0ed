using System;
using System.Collections.Generic;

internal sealed partial class BitCountHistogram: IIndexSource {
  /// <summary>
  /// One bucket per 16 units of the maximum segment size, fixed when the object is constructed.
  /// </summary>
  private readonly int bucketCount = Codec.CodecLimits.GetMaxSegmentSize() / 16;
  
  public BitCountHistogram() {
  }
  
  public string Name {
    get {
      return StringTable.Get(-1748563644);
    }
  }
  
  public string GetName() {
    return Name;
  }
  
  /// <summary>
  /// A histogram of payload sizes: one bin per packet, the size's bucket, with server-to-client
  /// sizes in the buckets after the client's. Data and timestamp are not read.
  /// </summary>
  public IEnumerable<int> EnumerateIndices(byte[] data, int offset, int count, DateTime timestamp, Codec.FlowDirection direction, int packetNumber) {
    yield return (direction == Codec.FlowDirection.ServerToClient ? bucketCount : 0) + Math.Min(count / 16, bucketCount - 1);
  }
  
  public bool CanSplit {
    get {
      return false;
    }
  }
}
