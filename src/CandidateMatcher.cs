using System;
using System.Collections.Generic;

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
    this.unitSize = Codec.CodecLimits.bim() / 9;
  }

  #endregion Constructors

  #region Public Methods

  public string Description
  {
    get { return StringTable.aun(-1748563860); }
  }

  public IEnumerable<int> EnumerateIndices(byte[] data, int offset, int length,
                                           DateTime timestamp,
                                           Codec.FlowDirection direction, int layer)
  {
    return new CandidateIterator(-2) { csq = this, css = data, csu = offset, csy = length, csw = direction };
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
}
