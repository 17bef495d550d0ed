using System;
using System.Collections.Generic;

internal sealed partial class ChecksumFilter : IIndexSource
{
  private byte[] sourceKey;
  private byte[] targetKey;
  private bool isSourceEnabled, isTargetEnabled;
  private int position;

  #region Public Methods

  public ChecksumFilter()
  {
    // The keys start empty rather than null, so the length-driven loops in the checksum code do
    // nothing until a key is assigned.
    sourceKey = new byte[0];
    targetKey = new byte[0];
    isSourceEnabled = true;
    isTargetEnabled = true;
    position = 0;
  }

  public string Description
  {
    get { return StringTable.aun(-1748563684); }
  }

  public IEnumerable<int> EnumerateIndices(byte[] data, int offset, int length,
                                           DateTime timestamp,
                                           Codec.FlowDirection direction, int layer)
  {
    return new ChecksumEnumerator(-2) { crs = this, crw = data, cry = offset, csa = length, cru = direction };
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
    return HashHelper.HashBytesSeeded(combinedFingerprint, 10);
  }

  #endregion Non-Public Methods
}
