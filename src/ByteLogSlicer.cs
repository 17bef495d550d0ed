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
  
  /// <summary>
  /// Direction and timestamp are not passed on. Data is only read when the result is enumerated.
  /// </summary>
  public IEnumerable<int> EnumerateIndices(byte[] data, int offset, int count, DateTime timestamp, Codec.FlowDirection direction, int limit) {
    HashPartIterator iterator = new HashPartIterator(-2);
    iterator.owner = this;
    iterator.data = data;
    iterator.offset = offset;
    iterator.count = count;
    iterator.limit = limit;
    return iterator;
  }
  
  public bool CanSplit {
    get {
      return false;
    }
  }
}
