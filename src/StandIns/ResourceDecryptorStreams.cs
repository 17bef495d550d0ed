// Stand-ins for the parts of the protection runtime's resource decryptor that build on
// IBlockTransform: CipherEngine, CipherStream, DecryptingStream, the missing members of
// NativeCipherContext, and the iterator interfaces oe<T>/dj<T> with the members that
// AsyncStateMachines.ResumableState lacks. Their code is not in this build: every member refuses
// (the two size setters and getters of NativeCipherContext only hold its values).
using System;
using System.IO;
using System.Security.Cryptography;

internal sealed class CipherEngine
{
    /// <summary>
    /// The constructor throws for any TransformSwitch, so GetInputSize never runs.
    /// </summary>
    public CipherEngine(TransformSwitch transform) => throw ProtectedCode.Missing();
    public int GetInputSize() => throw ProtectedCode.Missing();
}

internal sealed class CipherStream
{
    /// <summary>
    /// Unlike DecryptingStream, CipherStream does not derive from Stream, so it cannot be passed
    /// where a Stream is expected; its constructor throws in any case.
    /// </summary>
    public CipherStream(Stream source, CipherEngine engine) => throw ProtectedCode.Missing();
}

internal sealed class DecryptingStream : Stream
{
    /// <summary>
    /// The constructor throws, so the Stream overrides below have no instance, and leaveOpen, the
    /// thresholds and the random source are never stored.
    /// </summary>
    public DecryptingStream(CipherStream source, Thresholds thresholds, SecureRandomSource random, bool leaveOpen) => throw ProtectedCode.Missing();
    /// <summary>
    /// The capability flags throw instead of returning false, so code that checks CanRead or
    /// CanSeek first fails at that check.
    /// </summary>
    public override bool CanRead => throw ProtectedCode.Missing();
    public override bool CanSeek => throw ProtectedCode.Missing();
    public override bool CanWrite => throw ProtectedCode.Missing();
    public override long Length => throw ProtectedCode.Missing();
    public override long Position { get => throw ProtectedCode.Missing(); set => throw ProtectedCode.Missing(); }
    public override void Flush() => throw ProtectedCode.Missing();
    public override int Read(byte[] buffer, int offset, int count) => throw ProtectedCode.Missing();
    public override long Seek(long offset, SeekOrigin origin) => throw ProtectedCode.Missing();
    public override void SetLength(long value) => throw ProtectedCode.Missing();
    public override void Write(byte[] buffer, int offset, int count) => throw ProtectedCode.Missing();
}

partial class NativeCipherContext
{
    /// <summary>
    /// dkf and the static size helpers throw for every key and key size, so this path yields no
    /// IBlockTransform.
    /// </summary>
    internal static IBlockTransform dkf(bool decryption, RsaCipher key) => throw ProtectedCode.Missing();
    static byte[] ExportKeyBlob(RsaCipher key, out string blobType) => throw ProtectedCode.Missing();
    static int ComputeBlockSize(int keySize) => throw ProtectedCode.Missing();
    static int ComputeInputSize(int keySize, bool encrypting) => throw ProtectedCode.Missing();
    static int ComputeOutputSize(int keySize, bool encrypting) => throw ProtectedCode.Missing();
    /// <summary>
    /// These setters are the only members here that store anything; each writes one field that the
    /// matching getter returns unchanged, so after SetInputSize(117), GetInputSize() returns 117.
    /// </summary>
    void SetInputSize(int value) => inputSize = value;
    void SetOutputSize(int value) => outputSize = value;
    public int GetInputSize() => inputSize;
    public int GetOutputSize() => outputSize;
    /// <summary>
    /// TransformBlock throws, so the stored sizes can be read but no input is turned into output.
    /// </summary>
    public int TransformBlock(byte[] input, int inputOffset, int inputCount, byte[] output, int outputOffset, RandomNumberGenerator random) => throw ProtectedCode.Missing();
}

/// <summary>
/// oe&lt;T&gt; and dj&lt;T&gt; declare no members and leave T unconstrained, so any type can
/// implement them without adding code.
/// </summary>
internal interface oe<T>
{
}

internal interface dj<T>
{
}

internal static partial class AsyncStateMachines
{
    internal sealed partial class ResumableState
    {
        /// <summary>
        /// Each of these members throws, so GetValue yields nothing, and Release or Reset leave the
        /// state as it was.
        /// </summary>
        public ISessionHandle GetSessionHandle() => throw ProtectedCode.Missing();
        public bool IsValid() => throw ProtectedCode.Missing();
        public object GetValue() => throw ProtectedCode.Missing();
        public void Release() => throw ProtectedCode.Missing();
        public void Reset() => throw ProtectedCode.Missing();
    }
}
