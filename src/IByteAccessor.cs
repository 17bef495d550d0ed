/*
 * Declares a disposable accessor that reads or replaces a byte at a position.
 */
using System;
using System.Security.Cryptography.X509Certificates;

internal interface IByteAccessor : IDisposable
{
    void TryReadByte(int position, out byte value);
    void ReplaceByte(int position, ref byte value);
}
