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
public interface IFrameSink
{
    void Accept(PacketRecord record);
}
internal interface IFrameTransformer : IDisposable
{
    IEnumerable<ConversationFlow> Transform(IEnumerable<PacketRecord> records);
}
