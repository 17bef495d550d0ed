// Stand-in helper for the protection runtime (the interpreter MethodBridge and the decryptor of its
// encrypted method resource). That runtime's code and its resource are not in this build, so every
// stand-in member refuses through this one exception.
using System;

internal static class ProtectedCode
{
    internal const string NotInBuild = "The protected code (the encrypted method resource and the runtime that decrypts and runs it) is not in this build.";

    internal static NotSupportedException Missing() => new NotSupportedException(NotInBuild);
}
