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
  
  /// <summary>
  /// No owner is set and timestamp is not passed on. Data is only read when the result is
  /// enumerated.
  /// </summary>
  public IEnumerable<int> EnumerateIndices(byte[] data, int offset, int count, DateTime timestamp, Codec.FlowDirection direction, int limit) {
    StringHashIterator iterator = new StringHashIterator(-2);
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
