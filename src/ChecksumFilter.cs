using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

internal sealed partial class ChecksumFilter : IIndexSource
{
  private byte[] serverKey;
  private byte[] clientKey;
  private bool clientTurn, serverTurn;
  private int turnCount;

  #region Public Methods

  public ChecksumFilter()
  {
    // The keys start empty rather than null, so the length-driven loops in the checksum code do
    // nothing until a key is assigned.
    serverKey = new byte[0];
    clientKey = new byte[0];
    clientTurn = true;
    serverTurn = true;
    turnCount = 0;
  }

  public string Description
  {
    get { return StringTable.aun(-1748563684); }
  }

  public string GetName() { return Description; }

  public IEnumerable<int> EnumerateIndices(byte[] data, int offset, int length,
                                           DateTime timestamp,
                                           Codec.FlowDirection direction, int packetNumber)
  {
    return new ChecksumEnumerator(-2) { givenOwner = this, givenPayload = data, givenStart = offset, givenLength = length, givenDirection = direction };
  }

  public bool IsEnabled
  {
    get { return true; }
  }

  #endregion Public Methods

  #region Non-Public Methods

  /// <summary>
  /// Shifts both buffers by a hash of the reference text and calculates the checksum of the result
  /// </summary>
  /// <param name="fingerprintLocal">the first buffer, modified in place</param>
  /// <param name="fingerprintRemote">the second buffer, modified in place</param>
  /// <param name="referenceString">the text to use as part of the hash calculation</param>
  /// <returns>the checksum of the two shifted buffers</returns>
  private int ComputeKeyedChecksum(byte[] fingerprintLocal, byte[] fingerprintRemote, string referenceString)
  {
    // Each byte is shifted by the hash plus its index and wraps modulo 256, so local and remote
    // move in opposite directions.
    int referenceHash = HashHelper.HashString(referenceString);
    for (int i = 0; i < fingerprintLocal.Length; i++)
    {
      fingerprintLocal[i] = (byte)(fingerprintLocal[i] + referenceHash + i);
    }

    for (int i = 0; i < fingerprintRemote.Length; i++)
    {
      fingerprintRemote[i] = (byte)(fingerprintRemote[i] - referenceHash - i);
    }

    // Both arrays have been changed in place by now, so callers that reuse them see the shifted
    // bytes.
    return ComputeChecksum(fingerprintLocal, fingerprintRemote);
  }

  private int ComputeChecksum(byte[] fingerprintLocal, byte[] fingerprintRemote)
  {
    // The local bytes come first and the remote bytes follow, so swapping the arguments changes
    // the checksum.
    var combinedFingerprint = new byte[fingerprintLocal.Length + fingerprintRemote.Length];
    Array.Copy(fingerprintLocal, 0, combinedFingerprint, 0, fingerprintLocal.Length);
    Array.Copy(fingerprintRemote, 0, combinedFingerprint, fingerprintLocal.Length,
               fingerprintRemote.Length);
    return HashHelper.HashBytesSeeded(combinedFingerprint, Codec.CodecLimits.GetHashBits());
  }

  #endregion Non-Public Methods

  private sealed partial class ChecksumEnumerator : IteratorBase<int>, IEnumerable<int>, IEnumerable, IEnumerator<int>, IDisposable, IEnumerator
  {
    internal ChecksumFilter owner, givenOwner;
    internal byte[] payload, givenPayload;
    internal int start, givenStart, length, givenLength;
    internal Codec.FlowDirection direction, givenDirection;

    protected override void Bind() { owner = givenOwner; payload = givenPayload; start = givenStart; length = givenLength; direction = givenDirection; }

    [DebuggerHidden]
    public ChecksumEnumerator(
      int state)
    {
      this.state = state;
      this.initialThreadId = Environment.CurrentManagedThreadId;
    }

    bool IEnumerator.MoveNext()
    {
      ChecksumFilter owner = this.owner;
      switch (this.state)
      {
        case 0:
          this.state = -1;
          if (owner.turnCount >= 5)
          {
            return false;
          }
          // Client and server turns alternate: a key is taken from one side only after
          // the other side took its turn. At most 5 turns count toward the turn
          // limit.
          if (this.direction == Codec.FlowDirection.ClientToServer && owner.clientTurn)
          {
            int len = Math.Min(this.payload.Length - this.start, this.length);
            if (len < 0)
            {
              return false;
            }
            // The key holds at most the first 3 payload bytes. It is empty when start
            // equals the payload length.
            owner.clientKey = new byte[Math.Min(3, len)];
            Array.Copy(this.payload, this.start, owner.clientKey, 0, owner.clientKey.Length);
            owner.clientTurn = false;
            owner.serverTurn = true;
            owner.turnCount++;
            this.current = owner.ComputeChecksum(owner.serverKey, owner.clientKey);
            this.state = 1;
            return true;
          }
          if (this.direction == Codec.FlowDirection.ServerToClient && owner.serverTurn)
          {
            int len2 = Math.Min(this.payload.Length - this.start, this.length);
            if (len2 < 0)
            {
              return false;
            }
            owner.serverKey = new byte[Math.Min(3, len2)];
            Array.Copy(this.payload, this.start, owner.serverKey, 0, owner.serverKey.Length);
            owner.serverTurn = false;
            owner.clientTurn = true;
            owner.turnCount++;
            this.current = owner.ComputeChecksum(owner.clientKey, owner.serverKey);
            this.state = 4;
            return true;
          }
          return false;

        case 1:
          this.state = -1;
          // After the plain checksum, two keyed checksums follow on the next calls, with
          // keys in the same order as the first one.
          this.current = owner.ComputeKeyedChecksum(owner.serverKey, owner.clientKey, StringTable.GetString(-1748563667));
          this.state = 2;
          return true;

        case 2:
          this.state = -1;
          this.current = owner.ComputeKeyedChecksum(owner.serverKey, owner.clientKey, StringTable.GetString(-1748563661));
          this.state = 3;
          return true;

        case 3:
          this.state = -1;
          return false;

        case 4:
          this.state = -1;
          this.current = owner.ComputeKeyedChecksum(owner.clientKey, owner.serverKey, StringTable.GetString(-1748563655));
          this.state = 5;
          return true;

        case 5:
          this.state = -1;
          this.current = owner.ComputeKeyedChecksum(owner.clientKey, owner.serverKey, StringTable.GetString(-1748563703));
          this.state = 6;
          return true;

        case 6:
          this.state = -1;
          return false;

        default:
          return false;
      }
    }
  }
}
