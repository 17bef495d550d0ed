/*
 * Index source that yields one index per packet from the change in slice length since the previous
 * packet in the same direction. The owner keeps the last client-to-server length in seedValue and
 * the last server-to-client length in counter, so results depend on packet order. Client-to-server
 * values fall in the lower half of CodecLimits.GetTableSize() and server-to-client values in the
 * upper half.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

internal sealed partial class EmptySequenceSource : IIndexSource
{
  private int seedValue;
  private int counter;

  public EmptySequenceSource()
  {
  }

  public string Description
  {
    get { return StringTable.aun(-1748563114); }
  }

  public string GetName() { return Description; }

  IEnumerable<int> IIndexSource.EnumerateIndices(byte[] data, int offset, int length,
                                                 DateTime timestamp,
                                                 Codec.FlowDirection direction, int layer)
  {
    // Only length and direction are used; the payload bytes are never read.
    return new EmptyEnumerator(-2) { cui = this, cuh = length, cuf = direction };
  }

  public bool IsEnabled
  {
    get { return true; }
  }

  private sealed partial class EmptyEnumerator : IteratorBase<int>, IEnumerable<int>, IEnumerable, IEnumerator<int>, IDisposable, IEnumerator
  {
    internal EmptySequenceSource owner, cui;
    internal int value, cuh;
    internal Codec.FlowDirection direction, cuf;

    protected override void Bind() { owner = cui; value = cuh; direction = cuf; }

    [DebuggerHidden]
    public EmptyEnumerator(
      int state)
    {
      this.state = state;
      this.initialThreadId = Environment.CurrentManagedThreadId;
    }

    bool IEnumerator.MoveNext()
    {
      EmptySequenceSource owner = this.owner;
      if (this.state == 0)
      {
        this.state = -1;
        int num = 0;
        int num2 = 0;
        if (this.direction == Codec.FlowDirection.ClientToServer)
        {
          num = this.value - owner.seedValue;
          owner.seedValue = this.value;
        }
        else if (this.direction == Codec.FlowDirection.ServerToClient)
        {
          num = this.value - owner.counter;
          owner.counter = this.value;
          num2 = Codec.CodecLimits.GetTableSize() / 2;
        }
        if (num < 0)
        {
          num = -num;
        }
        // With a table size of 100, a previous client length of 120 and a current one of 20 give
        // 100, then 100 % 50 = 0; a server packet adds 50. Any other direction yields 0.
        num %= Codec.CodecLimits.GetTableSize() / 2;
        this.current = num + num2;
        this.state = 1;
        return true;
      }
      if (this.state != 1)
      {
        return false;
      }
      this.state = -1;
      return false;
    }
  }
}
