/*
 * Checks a byte MAC against a value, and builds a MAC from a list of members. Verify builds a
 * shared transform once, from the fixed exponent 65537 and the stored modulus. It then encrypts
 * the value with the nonce through ObjectBytesConverter and compares the result byte by byte.
 * ComputeMac joins each member's byte form and unwraps the result with the key and nonce through
 * LengthPrefixedReader.
 */
using System;
using System.IO;
using System.Security.Cryptography;

internal static class MacVerifier
{
	private static readonly RsaKey exponent = RsaKey.cmm(65537uL);

	private static readonly byte[] modulus = LoadModulus();

	private static TransformSwitch transform;

	private static bool initialized;

	private static readonly object sync = new object();

	private static void EnsureInitialized()
	{
		// This is a fast path; the lock and the second check let only one thread build the
		// transform, and initialized is set only after transform is assigned.
		if (initialized)
		{
			return;
		}
		lock (sync)
		{
			if (!initialized)
			{
				RsaKey key = new RsaKey(1, modulus);
				RsaCipher cipher = new RsaCipher(false, key, exponent);
				transform = new TransformSwitch(true, cipher, false);
				initialized = true;
			}
		}
	}

	private static byte[] LoadModulus()
	{
		return null;
	}

	public static bool Verify(object value, byte[] mac, ulong nonce)
	{
		// A null MAC or value gives false instead of throwing.
		if (mac == null)
		{
			return false;
		}
		if (value == null)
		{
			return false;
		}
		EnsureInitialized();
		byte[] expected = ObjectBytesConverter.EncryptValue(value, nonce, transform, null);
		return BytesEqual(mac, expected);
	}

	private static bool BytesEqual(byte[] first, byte[] second)
	{
		if (first.Length != second.Length)
		{
			return false;
		}
		for (int i = 0; i < first.Length; i++)
		{
			if (first[i] != second[i])
			{
				return false;
			}
		}
		return true;
	}

	public static byte[] ComputeMac(object[] members, byte[] key, ulong nonce)
	{
		if (members == null)
		{
			throw new ArgumentNullException("members");
		}
		if (key == null)
		{
			throw new ArgumentNullException("key");
		}
		byte[] combined;
		using (MemoryStream memoryStream = new MemoryStream())
		{
			// Member bytes are joined with no separator, so the order of the members changes the
			// result; an empty array gives an empty buffer.
			foreach (object member in members)
			{
				byte[] memberBytes = ObjectBytesConverter.ToBytes(member);
				memoryStream.Write(memberBytes, 0, memberBytes.Length);
			}
			combined = memoryStream.ToArray();
		}
		LengthPrefixedReader reader = new LengthPrefixedReader(combined, (long)nonce);
		return reader.UnwrapPrefixed(key);
	}
}
