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
  
  /// <summary>
  /// Nothing is read from data until the result is enumerated, so the array must stay unchanged
  /// until then. Timestamp is not passed on.
  /// </summary>
  public IEnumerable<int> EnumerateIndices(byte[] data, int offset, int count, DateTime timestamp, Codec.FlowDirection direction, int limit) {
    BitCountIterator iterator = new BitCountIterator(-2);
    iterator.owner = this;
    iterator.data = data;
    iterator.offset = offset;
    iterator.count = count;
    iterator.direction = direction;
    iterator.limit = limit;
    return iterator;
  }
  
  public bool CanSplit {
    get {
      return false;
    }
  }
}
