// Stand-ins for the protection runtime's resource decryptor and message check: the key and cipher
// classes (RsaKey, RsaCipher, HashEngine, PasswordDerivation, ArrayMixer, r), the native crypto
// wrapper (CryptoLibrary), the length-prefixed codec base (ByteStreamBase, ReadOptions) and the
// Windows version probe the native path checks. Their code and keys are not in this build: every
// member refuses.
using System;

/// <summary>
/// Both ways to get an RsaKey, the constructor and the static cmm, throw, so no RsaKey value is
/// ever produced and its instance members have nothing to run on.
/// </summary>
internal sealed class RsaKey
{
    public RsaKey(int sign, byte[] magnitude) => throw ProtectedCode.Missing();
    public static RsaKey cmm(ulong value) => throw ProtectedCode.Missing();
    public int GetKeySize() => throw ProtectedCode.Missing();
    public int eqc() => throw ProtectedCode.Missing();
}

/// <summary>
/// The constructor throws, so GetKey and etq are never reached, and building one needs two RsaKey
/// values that cannot be made either.
/// </summary>
internal sealed class RsaCipher
{
    public RsaCipher(bool isPrivate, RsaKey modulus, RsaKey exponent) => throw ProtectedCode.Missing();
    public RsaKey GetKey() => throw ProtectedCode.Missing();
    public RsaKey etq() => throw ProtectedCode.Missing();
}

/// <summary>
/// HashEngine declares no constructor, so the implicit public one can make an instance, but each of
/// its methods then throws on the first call.
/// </summary>
internal sealed class HashEngine
{
    public void Initialize(bool encrypting, RsaCipher key) => throw ProtectedCode.Missing();
    public int GetOutputBlockSize() => throw ProtectedCode.Missing();
    public int GetInputBlockSize() => throw ProtectedCode.Missing();
    public RsaKey ConvertInput(byte[] input, int offset, int length) => throw ProtectedCode.Missing();
    public RsaKey ProcessBlock(RsaKey value) => throw ProtectedCode.Missing();
    public int ConvertOutput(RsaKey value, byte[] output, int offset) => throw ProtectedCode.Missing();
}

internal sealed class PasswordDerivation
{
    /// <summary>
    /// The constructor throws for any password, salt or iteration count, including empty arrays or
    /// zero, so GetBytes never yields bytes.
    /// </summary>
    public PasswordDerivation(byte[] password, byte[] salt, int iterations) => throw ProtectedCode.Missing();
    public byte[] GetBytes(int count) => throw ProtectedCode.Missing();
}

internal static class ArrayMixer
{
    /// <summary>
    /// dyg throws before touching its arguments, so the array passed in is left unchanged.
    /// </summary>
    public static void dyg(byte[] data, int offset, int count, byte[] key) => throw ProtectedCode.Missing();
}

internal sealed class r
{
    /// <summary>
    /// Declaring this constructor removes the implicit one, so no r instance can be made at all.
    /// </summary>
    public r(Thresholds thresholds) => throw ProtectedCode.Missing();
}

internal static class CryptoLibrary
{
    /// <summary>
    /// It has no initializer and CryptoLibrary is not partial, so nothing here assigns it and it
    /// stays null.
    /// </summary>
    public static readonly string SYM_ALGO_AES_128;

    /// <summary>
    /// All three overloads throw; in the two with an out handle the throw comes before assignment,
    /// so no AlgorithmHandle or KeyHandle reaches a caller.
    /// </summary>
    public static uint CryptoLibraryResult(uint status) => throw ProtectedCode.Missing();
    public static uint CryptoLibraryResult(out AlgorithmHandle handle, string algorithm, uint flags) => throw ProtectedCode.Missing();
    public static uint CryptoLibraryResult(AlgorithmHandle algorithm, IntPtr importKey, string blobType, IntPtr keyObject, out KeyHandle key, byte[] blob, int blobLength, uint flags) => throw ProtectedCode.Missing();

    public sealed class AlgorithmHandle
    {
        /// <summary>
        /// The class declares no constructor, so instances can be made, but Dispose on one throws.
        /// </summary>
        public void Dispose() => throw ProtectedCode.Missing();
    }

    public sealed class KeyHandle
    {
        public void Dispose() => throw ProtectedCode.Missing();
    }
}

internal abstract class ByteStreamBase
{
    /// <summary>
    /// Any subclass must chain to this protected constructor, so constructing a subclass throws
    /// here.
    /// </summary>
    protected ByteStreamBase(byte[] octets, long scale) => throw ProtectedCode.Missing();
    protected byte[] ded(byte[] data, bool flag) => throw ProtectedCode.Missing();
    protected static int ded(byte[] data, int offset) => throw ProtectedCode.Missing();
    protected static int dee(int headerValue) => throw ProtectedCode.Missing();
}

/// <summary>
/// ReadOptions declares no members and, being abstract, has instances only through a subclass.
/// </summary>
internal abstract class ReadOptions
{
}

internal static partial class WindowsVersionProbe
{
    /// <summary>
    /// Both private probes throw on any call, whatever OperatingSystem value is passed.
    /// </summary>
    private static bool CanProbe() => throw ProtectedCode.Missing();
    private static bool Probe(OperatingSystem os) => throw ProtectedCode.Missing();
}
