using System;
using System.Collections.Generic;

internal sealed partial class EmptySequenceSource : IIndexSource
{
  private int seedValue;
  private int counter;

  public EmptySequenceSource()
  {
  }

  string IIndexSource.Description
  {
    get { return StringTable.aun(-1748563114); }
  }

  IEnumerable<int> IIndexSource.EnumerateIndices(byte[] data, int offset, int length,
                                                 DateTime timestamp,
                                                 Codec.FlowDirection direction, int layer)
  {
    // The data and offset are not passed, so the enumerator sees only the length and the
    // direction.
    return new EmptyEnumerator(-2) { cui = this, cuh = length, cuf = direction };
  }

  public bool IsEnabled
  {
    get { return true; }
  }
}
