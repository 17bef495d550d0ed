using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

internal sealed partial class EmptySequenceSource : IIndexSource
{
  private int lastClientLength;
  private int lastServerLength;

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
                                                 Codec.FlowDirection direction, int packetNumber)
  {
    // The data and offset are not passed, so the enumerator sees only the length and the
    // direction.
    return new EmptyEnumerator(-2) { givenOwner = this, givenLength = length, givenDirection = direction };
  }

  public bool IsEnabled
  {
    get { return true; }
  }

  private sealed partial class EmptyEnumerator : IteratorBase<int>, IEnumerable<int>, IEnumerable, IEnumerator<int>, IDisposable, IEnumerator
  {
    internal EmptySequenceSource owner, givenOwner;
    internal int length, givenLength;
    internal Codec.FlowDirection direction, givenDirection;

    protected override void Bind() { owner = givenOwner; length = givenLength; direction = givenDirection; }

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
        int delta = 0;
        int bandStart = 0;
        if (this.direction == Codec.FlowDirection.ClientToServer)
        {
          delta = this.length - owner.lastClientLength;
          owner.lastClientLength = this.length;
        }
        else if (this.direction == Codec.FlowDirection.ServerToClient)
        {
          delta = this.length - owner.lastServerLength;
          owner.lastServerLength = this.length;
          bandStart = Codec.CodecLimits.GetTableSize() / 2;
        }
        // Uses the absolute change since the last length in the same direction, kept in the
        // lower half for client-to-server and the upper half for server-to-client.
        if (delta < 0)
        {
          delta = -delta;
        }
        delta %= Codec.CodecLimits.GetTableSize() / 2;
        this.current = delta + bandStart;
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
