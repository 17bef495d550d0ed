using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

internal sealed partial class CandidateMatcher : IIndexSource
{
  private List<ushort> keyBuffer;
  private Codec.FlowDirection currentDirection;
  private int unitSize;

  #region Constructors

  public CandidateMatcher()
  {
    this.keyBuffer = new List<ushort>();
    this.currentDirection = Codec.FlowDirection.Unknown;
    // One ninth of the limit per band, matching the nine direction pairs that ComputeOffset can
    // produce.
    this.unitSize = Codec.CodecLimits.GetIndexLimit() / 9;
  }

  #endregion Constructors

  #region Public Methods

  public string Description
  {
    get { return StringTable.aun(-1748563860); }
  }

  public string GetName() { return Description; }

  public IEnumerable<int> EnumerateIndices(byte[] data, int offset, int length,
                                           DateTime timestamp,
                                           Codec.FlowDirection direction, int packetNumber)
  {
    return new CandidateIterator(-2) { givenOwner = this, givenPayload = data, givenStart = offset, givenLength = length, givenDirection = direction };
  }

  public bool IsEnabled
  {
    get { return true; }
  }

  #endregion Public Methods

  #region Non-Public Methods

  private ushort MakeKey(byte octet0, byte octet1)
  {
    // octet0 becomes the high byte; for example 0x12 and 0x34 give 0x1234.
    return (ushort)((((ushort)octet0) << 8) + octet1);
  }

  private int ComputeOffset(Codec.FlowDirection first, Codec.FlowDirection second)
  {
    int seperation = 0;

    // Both the current direction and the second direction add a multiple of unitSize, so the nine
    // combinations land in nine separate bands of width unitSize.
    if (this.currentDirection == Codec.FlowDirection.ClientToServer)
    {
      seperation += 3 * this.unitSize;
    }
    else if (this.currentDirection == Codec.FlowDirection.ServerToClient)
    {
      seperation += 6 * this.unitSize;
    }

    if (second == Codec.FlowDirection.ClientToServer)
    {
      seperation += this.unitSize;
    }
    else if (second == Codec.FlowDirection.ServerToClient)
    {
      seperation += 2 * this.unitSize;
    }

    return seperation;
  }

  #endregion Non-Public Methods

  private sealed partial class CandidateIterator : IteratorBase<int>, IEnumerable<int>, IEnumerable, IEnumerator<int>, IDisposable, IEnumerator
  {
    internal CandidateMatcher owner, givenOwner;
    internal byte[] payload, givenPayload;
    internal int start, givenStart, length, givenLength, index;
    internal Codec.FlowDirection direction, givenDirection;
    internal List<ushort> keys;

    protected override void Bind() { owner = givenOwner; payload = givenPayload; start = givenStart; length = givenLength; direction = givenDirection; }

    [DebuggerHidden]
    public CandidateIterator(
      int state)
    {
      this.state = state;
      this.initialThreadId = Environment.CurrentManagedThreadId;
    }

    bool IEnumerator.MoveNext()
    {
      CandidateMatcher owner = this.owner;
      switch (this.state)
      {
        case 0:
          this.state = -1;
          this.keys = new List<ushort>();
          this.index = 0;
          break;

        case 1:
          this.state = -1;
          this.index++;
          break;

        default:
          return false;
      }
      // Yields one index for each pair found in the previous packet's keys. The key list is
      // only handed over once the loop ends, so an enumeration stopped early keeps the old
      // keys.
      for (; this.start + 2 * this.index + 1 < this.payload.Length && 2 * this.index + 1 < this.length && this.index < 16; this.index++)
      {
        ushort key = owner.MakeKey(this.payload[this.start + this.index * 2], this.payload[this.start + this.index * 2 + 1]);
        if (!this.keys.Contains(key))
        {
          this.keys.Add(key);
        }
        if (owner.keyBuffer.Contains(key))
        {
          this.current = owner.ComputeOffset(owner.currentDirection, this.direction) + Math.Min(this.index, owner.unitSize - 1);
          this.state = 1;
          return true;
        }
      }
      owner.keyBuffer = this.keys;
      owner.currentDirection = this.direction;
      return false;
    }
  }
}
