using System;
using System.Collections.Generic;

internal sealed partial class BigEndianReader : IIndexSource
{
  public BigEndianReader()
  {
  }

  public string Description
  {
    get { return StringTable.aun(-1748562560); }
  }

  public IEnumerable<int> EnumerateIndices(byte[] data, int offset, int length,
                                           DateTime timestamp,
                                           Codec.FlowDirection direction, int layer)
  {
    // The layer is passed so the iterator can take the protocol layer into account when reading.
    return new BigEndianIterator(-2) { cur = data, cut = offset, cup = length, cun = layer };
  }

  public bool IsEnabled
  {
    // Reporting false marks this source as disabled even though it can still be enumerated.
    get { return false; }
  }
}
