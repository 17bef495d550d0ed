using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

internal sealed partial class IndexedTable : IIndexSource
{
  private readonly int maxSegmentSize;
  private readonly SortedList<Codec.FlowDirection, int> thresholds;
  private readonly int maxSize;
  private readonly double exponent;

  #region Constructors

  public IndexedTable()
  {
    maxSegmentSize = Codec.CodecLimits.GetMaxSegmentSize();
    thresholds = new SortedList<Codec.FlowDirection, int>(2);
    thresholds[Codec.FlowDirection.ClientToServer] = 0;
    // The server-to-client direction starts halfway through the range, so the two directions never
    // overlap.
    thresholds[Codec.FlowDirection.ServerToClient] = Codec.CodecLimits.GetIndexLimit() / 2;
    maxSize = Codec.CodecLimits.GetIndexLimit() / 8;
    // The exponent is chosen so that maxSegmentSize to this power equals maxSize, which maps sizes
    // 0 to 1500 onto 0 to maxSize.
    exponent = Math.Log(maxSize) / Math.Log(maxSegmentSize);
  }

  #endregion Constructors

  private int ScaleSize(int size)
  {
    // Results are capped at maxSize - 1, so sizes above 1500 stay inside their band.
    return Math.Min(maxSize - 1, (int)Math.Pow((double)size, exponent));
  }

  public string Description
  {
    get { return StringTable.aun(-1748562911); }
  }

  public string GetName() { return Description; }

  public IEnumerable<int> EnumerateIndices(byte[] data, int offset, int length,
                                           DateTime timestamp,
                                           Codec.FlowDirection direction, int packetNumber)
  {
    return new IndexedTableIterator(-2) { givenOwner = this, givenLength = length, givenDirection = direction, givenPacketNumber = packetNumber };
  }

  #region Properties

  public bool IsEnabled
  {
    get { return false; }
  }

  #endregion Properties

  private sealed partial class IndexedTableIterator : IteratorBase<int>, IEnumerable<int>, IEnumerable, IEnumerator<int>, IDisposable, IEnumerator
  {
    internal IndexedTable owner, givenOwner;
    internal int length, givenLength, packetNumber, givenPacketNumber;
    internal Codec.FlowDirection direction, givenDirection;

    protected override void Bind() { owner = givenOwner; length = givenLength; direction = givenDirection; packetNumber = givenPacketNumber; }

    [DebuggerHidden]
    public IndexedTableIterator(
      int state)
    {
      this.state = state;
      this.initialThreadId = Environment.CurrentManagedThreadId;
    }

    bool IEnumerator.MoveNext()
    {
      IndexedTable owner = this.owner;
      if (this.state == 0)
      {
        this.state = -1;
        if (this.packetNumber >= 4)
        {
          return false;
        }
        if (this.direction == 0)
        {
          // An unknown direction yields nothing.
          return false;
        }
        // Each packet number takes a band of maxSize values above the threshold for the
        // direction, and the scaled length picks the place inside the band.
        this.current = owner.thresholds[this.direction] + this.packetNumber * owner.maxSize + owner.ScaleSize(this.length);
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
