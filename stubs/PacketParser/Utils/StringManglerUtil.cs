// Replaces part of the outside library PacketParser that the program was built against: a small
// working replacement written from the program's calls.
using System.Text;

namespace PacketParser.Utils
{
    public static class StringManglerUtil
    {
        /// <summary>
        /// Printable ASCII characters as they are and '.' for every other byte, so the text has
        /// one character per byte. keepLineBreaks keeps tab, CR and LF, as a transcript needs.
        /// </summary>
        public static string GetAsciiString(byte[] data, int offset, int length, bool keepLineBreaks)
        {
            StringBuilder text = new StringBuilder(length);
            for (int i = offset; i < offset + length && i < data.Length; i++)
            {
                byte b = data[i];
                bool keep = (b >= 32 && b < 127) || (keepLineBreaks && (b == '\t' || b == '\r' || b == '\n'));
                text.Append(keep ? (char)b : '.');
            }
            return text.ToString();
        }
    }
}
