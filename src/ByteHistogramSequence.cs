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
  
  /// <summary>
  /// Direction is stored but timestamp is not passed on. Data is only read when the result is
  /// enumerated.
  /// </summary>
  public IEnumerable<int> EnumerateIndices(byte[] data, int offset, int count, DateTime timestamp, Codec.FlowDirection direction, int limit) {
    ByteHistogramIterator iterator = new ByteHistogramIterator(-2);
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
