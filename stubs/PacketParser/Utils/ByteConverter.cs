// Replaces part of the outside library PacketParser that the program was built against: a small
// working replacement written from the program's calls.
using System;
using System.Collections.Generic;
using System.Text;

namespace PacketParser.Utils
{
    /// <summary>
    /// Reads numbers and strings from byte arrays. The bool reverseByteOrder is false for network
    /// order (big-endian) and true for little-endian.
    /// </summary>
    public static class ByteConverter
    {
        /// <summary>Reads nBytes (1 to 4) bytes as one unsigned number.</summary>
        public static uint ToUInt32(byte[] data, int offset, int nBytes, bool reverseByteOrder)
        {
            return (uint)Read(data, offset, nBytes, reverseByteOrder);
        }

        public static ushort ToUInt16(byte[] data, int offset, bool reverseByteOrder)
        {
            return (ushort)Read(data, offset, 2, reverseByteOrder);
        }

        public static ulong ToUInt64(byte[] data, int offset, bool reverseByteOrder)
        {
            return Read(data, offset, 8, reverseByteOrder);
        }

        private static ulong Read(byte[] data, int offset, int nBytes, bool reverseByteOrder)
        {
            if (offset < 0 || offset + nBytes > data.Length) throw new ArgumentOutOfRangeException(nameof(offset));
            ulong value = 0;
            for (int i = 0; i < nBytes; i++)
                value = (value << 8) | data[offset + (reverseByteOrder ? nBytes - 1 - i : i)];
            return value;
        }

        /// <summary>
        /// Reads a string that ends with a null character or after maxLength bytes, whichever
        /// comes first, and moves offset past it (and past the null). Unicode strings are UTF-16
        /// in the given byte order; others are UTF-8.
        /// </summary>
        public static string ReadNullTerminatedString(byte[] data, ref int offset, bool unicode, bool reverseByteOrder, int maxLength)
        {
            int charSize = unicode ? 2 : 1;
            int end = Math.Min(data.Length, offset + maxLength);
            int length = 0;
            while (offset + length + charSize <= end && (data[offset + length] != 0 || (unicode && data[offset + length + 1] != 0)))
                length += charSize;
            Encoding encoding = !unicode ? Encoding.UTF8 : reverseByteOrder ? Encoding.Unicode : Encoding.BigEndianUnicode;
            string text = encoding.GetString(data, offset, length);
            offset += length;
            if (offset + charSize <= end) offset += charSize;
            return text;
        }

        /// <summary>Converts hex digits, optionally starting with "0x", to bytes.</summary>
        public static byte[] ToByteArrayFromHexString(string hex)
        {
            if (hex.StartsWith("0x", StringComparison.OrdinalIgnoreCase)) hex = hex.Substring(2);
            if (hex.Length % 2 == 1) hex = "0" + hex;
            byte[] bytes = new byte[hex.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
                bytes[i] = Convert.ToByte(hex.Substring(2 * i, 2), 16);
            return bytes;
        }

        /// <summary>
        /// Quoted-printable form of the text's UTF-8 bytes: printable ASCII other than '=', space,
        /// tab and line breaks stay as they are, every other byte becomes "=XX".
        /// </summary>
        public static IEnumerable<byte> ToQuotedPrintable(string text)
        {
            foreach (byte b in Encoding.UTF8.GetBytes(text))
            {
                if ((b >= 32 && b <= 126 && b != '=') || b == '\t' || b == '\r' || b == '\n')
                {
                    yield return b;
                }
                else
                {
                    foreach (char c in "=" + b.ToString("X2")) yield return (byte)c;
                }
            }
        }
    }
}
