// Replaces part of the outside library PacketParser that the program was built against: a small
// working replacement written from the program's calls.
using System;

namespace PacketParser.Utils
{
    /// <summary>Boyer-Moore byte search with tables that the caller builds once per pattern.</summary>
    public static class BoyerMoore
    {
        /// <summary>
        /// Bad-character table: for each byte value, the distance from its last position in the
        /// needle to the needle's end (needle length when absent). ignoreCase treats ASCII letters
        /// of either case alike.
        /// </summary>
        public static int[] MakeByteTable(byte[] needle, bool ignoreCase)
        {
            int[] table = new int[256];
            for (int i = 0; i < table.Length; i++) table[i] = needle.Length;
            for (int i = 0; i < needle.Length; i++)
            {
                table[needle[i]] = needle.Length - 1 - i;
                if (ignoreCase) table[OtherCase(needle[i])] = needle.Length - 1 - i;
            }
            return table;
        }

        /// <summary>Good-suffix table: the shift after a mismatch that follows k matched bytes.</summary>
        public static int[] MakeOffsetTable(byte[] needle)
        {
            int n = needle.Length;
            int[] table = new int[n];
            int lastPrefixPosition = n;
            for (int i = n; i > 0; i--)
            {
                if (IsPrefix(needle, i)) lastPrefixPosition = i;
                table[n - i] = lastPrefixPosition - i + n;
            }
            for (int i = 0; i < n - 1; i++)
            {
                int suffixLength = SuffixLength(needle, i);
                table[suffixLength] = n - 1 - i + suffixLength;
            }
            return table;
        }

        /// <summary>
        /// Index of the first occurrence of needle in haystack, or -1. With ignoreCase the
        /// good-suffix table (built case-sensitively) is not used.
        /// </summary>
        public static int IndexOf(byte[] haystack, byte[] needle, int[] byteTable, int[] offsetTable, bool ignoreCase)
        {
            int n = needle.Length;
            if (n == 0) return 0;
            for (int i = n - 1; i < haystack.Length;)
            {
                int j = n - 1;
                while (Same(needle[j], haystack[i], ignoreCase))
                {
                    if (j == 0) return i;
                    i--;
                    j--;
                }
                i += Math.Max(ignoreCase ? n - j : offsetTable[n - 1 - j], byteTable[haystack[i]]);
            }
            return -1;
        }

        private static bool Same(byte a, byte b, bool ignoreCase)
        {
            return a == b || (ignoreCase && OtherCase(a) == b);
        }

        private static byte OtherCase(byte b)
        {
            if (b >= 'a' && b <= 'z') return (byte)(b - 32);
            if (b >= 'A' && b <= 'Z') return (byte)(b + 32);
            return b;
        }

        private static bool IsPrefix(byte[] needle, int position)
        {
            for (int i = position, j = 0; i < needle.Length; i++, j++)
                if (needle[i] != needle[j]) return false;
            return true;
        }

        private static int SuffixLength(byte[] needle, int position)
        {
            int length = 0;
            for (int i = position, j = needle.Length - 1; i >= 0 && needle[i] == needle[j]; i--, j--) length++;
            return length;
        }
    }
}
