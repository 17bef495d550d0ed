/*
 * Static hashing helpers for bytes and integers. They cover nibble folding, polynomial hashes with
 * seed 7 and multiplier 31, a shift-and-xor hash over int arrays, and reduction of a hash into a
 * range set by a bit count. HashBytesSeeded widens bytes to ints for HashInts, which passes its
 * result through ModReduce. ModReduce takes the remainder by a fixed prime for that bit count and
 * then lifts negative results by adding 2^mod.
 */
using System;

/// <summary>
/// Class containing static helper methods for the hash functions.
/// </summary>
sealed class HashHelper
{
	public HashHelper()
	{
	}

	public static byte FoldNibble(byte a)
	{
		// XORs the high nibble into the low one and keeps 4 bits: 0xA3 gives 0x3 xor 0xA, which is
		// 0x9.
		return (byte)((a ^ (a >> 4)) & 0x0F);
	}

	public static byte MixNibbles(byte a, byte b)
	{
		return (byte)((FoldNibble(a) << 4) ^ FoldNibble(b));
	}

	public static byte SelectNibble(byte a, bool high)
	{
		if (high)
			return (byte)(a >> 4);
		else
			return (byte)(a & 0x0F);
	}

	/// <summary>
	/// Keeps the top topBits bits and the bottom bottomBits bits of key. For example, (1, 2) gives
	/// mask 0x80000003.
	/// </summary>
	public static int MaskBits(int key, int topBits, int bottomBits)
	{
		int result = 0;
		int i;
		int topMask = 0;
		int bottomMask = 0;
		for (i = 0; i < topBits; i++)
			topMask |= (1 << (31 - i));
		for (i = 0; i < bottomBits; i++)
			bottomMask |= (1 << i);
		result = topMask | bottomMask;
		return key & result;
	}

	public static int HashString(string key)
	{
		int acc = 7;
		// Overflow wraps in the default unchecked context, so long strings still produce an int.
		for (int i = 0; i < key.Length; i++)
			acc = (acc * 31) + key[i];
		return acc;
	}

	public static int HashBytes(byte[] key)
	{
		return HashRange(key, 0, key.Length);
	}

	/// <summary>
	/// Perform hashing on a portion of an array of bytes, with the specified starting position and range.
	/// </summary>
	public static int HashRange(byte[] key, int start, int len)
	{
		int result = 7;
		// Reads key[start] through key[start+len-1], with the same seed and multiplier as
		// HashString.
		for (int idx = start; idx < start + len; ++idx)
			result = result * 31 + key[idx];
		return result;
	}

	public static int HashBytesSeeded(byte[] key, int mod)
	{
		int[] keyInt = new int[key.Length];
		for (int i = 0; i < key.Length; i++)
			keyInt[i] = key[i];
		return HashInts(keyInt, mod);
	}

	public static int HashInts(int[] key, int mod)
	{
		int result = 0;
		for (int i = 0; i < key.Length; ++i)
		{
			int shift = (i * 3) % 32;
			result = result ^ (key[i] << shift) ^ ((MaskBits(key[i], shift, 0) >> (32 - i)));
		}
		return ModReduce(result, mod);
	}

	public static int ModReduce(int key, int mod)
	{
		return ReduceModulo(key, mod, true);
	}

	public static int ReduceModulo(int key, int mod, bool prime)
	{
		// modulation is 2^mod. In the prime branch it only lifts negative remainders: with mod 4
		// and key -5, -5 % 13 is -5, and adding 16 gives 11. In the other branch, shifted copies
		// of key are xored in while they stay positive, and the result is taken modulo 2^mod.
		int modulation = 1 << mod;
		int result;
		if (prime)
			result = key % GetPrimeModulus(mod);
		else
		{
			result = key;
			for (int i = 1; key >> (i * mod) > 0 && i * mod < 32; ++i)
				result ^= (key >> (i * mod));
			result = result % modulation;
		}
		while (result < 0)
			result += modulation;
		return result;
	}

	/// <summary>
	/// Maps bit counts 1 through 16 to a fixed modulus no larger than 2^length; each is prime
	/// except 1 for length 1, and any other length throws.
	/// </summary>
	static int GetPrimeModulus(int length)
	{
		if (length == 1)
			return 1;
		if (length == 2)
			return 3;
		if (length == 3)
			return 7;
		if (length == 4)
			return 13;
		if (length == 5)
			return 31;
		if (length == 6)
			return 61;
		if (length == 7)
			return 127;
		if (length == 8)
			return 251;
		if (length == 9)
			return 509;
		if (length == 10)
			return 1021;
		if (length == 11)
			return 2039;
		if (length == 12)
			return 4093;
		if (length == 13)
			return 8191;
		if (length == 14)
			return 16381;
		if (length == 15)
			return 32749;
		if (length == 16)
			return 65521;
		throw new Exception("Value of HASH must be >= 1 and <= 16 got " + length.ToString() + " instead.");
	}
}
