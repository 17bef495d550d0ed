using System;
using System.Collections.Generic;
using System.Security.Cryptography;

internal interface IBlockTransform
{
    int GetOutputSize();
    int GetInputSize();
    int TransformBlock(byte[] input, int inputOffset, int inputCount, byte[] output, int outputOffset, RandomNumberGenerator random);
}
internal interface IResultProvider
{
    ISessionHandle GetSessionHandle();
}
internal interface ISessionHandle
{
    bool IsValid();
    object GetValue();
    void Release();
}
public interface IMembershipSet<T0>
{
    bool IsEmpty();
    bool ContainsItem(T0 item);
    bool ContainsItemWith(T0 item, IEqualityComparer<T0> comparer);
}
internal interface IResettable
{
    void Reset();
}
/// <summary>
/// Where a flow hands its packets for protocol identification.
/// </summary>
public interface IFrameSink
{
    void AddFrame(PacketRecord record);
    ICollection<IIndexSource> GetIndexSources();
    ICollection<ConnectionInfo> GetKnownProfiles();
    /// <summary>
    /// The best guess so far: (application id, divergence), lower is better; null before any data.
    /// </summary>
    Tuple<string, double> GetBestMatch();
    /// <summary>
    /// Fixes the guess, as Complete does, and returns it.
    /// </summary>
    Tuple<string, double> GetPayloadState();
    void Complete();
}
internal interface IFrameTransformer : IDisposable
{
    IEnumerable<ConversationFlow> Transform(IEnumerable<PacketRecord> records);
    IEnumerable<HostStatistics> GetMergedResults();
}
