// Replaces part of the outside library SharedUtils that the program was built against: a small
// working replacement written from the program's calls (the program imports this namespace).
namespace SharedUtils.Utils
{
    /// <summary>Writes unsigned numbers in big- or little-endian byte order.</summary>
    internal static class ByteOrder
    {
        internal static void Put(byte[] buffer, int offset, ulong value, int size, bool littleEndian)
        {
            for (int i = 0; i < size; i++)
                buffer[offset + (littleEndian ? i : size - 1 - i)] = (byte)(value >> (8 * i));
        }

        internal static byte[] GetBytes(ulong value, int size, bool littleEndian)
        {
            byte[] bytes = new byte[size];
            Put(bytes, 0, value, size, littleEndian);
            return bytes;
        }
    }
}
