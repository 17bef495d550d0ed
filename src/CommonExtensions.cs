/*
 * Holds two extension helpers. FormatTimestamp renders a DateTime as its UTC text followed by its
 * local text, joined by strings from StringTable, and falls back to the UTC text alone if building
 * the local part throws. CompareAddresses orders addresses by address family first and then byte
 * by byte, returning the first difference it finds.
 */
using System;
using System.Net;

internal static class CommonExtensions
{
	public static string FormatTimestamp(this DateTime timestamp)
	{
		string str = timestamp.ToUniversalTime().ToString(StringTable.Get(-1748550695));
		string result;
		try
		{
			string str2 = timestamp.ToLocalTime().ToString(StringTable.Get(-1748550912));
			result = str + StringTable.Get(-1748550883) + str2 + StringTable.Get(-1748537584);
		}
		catch
		{
			result = str;
		}
		return result;
	}

	public static int CompareAddresses(this IPAddress ipa, IPAddress other)
	{
		if (ipa.AddressFamily != other.AddressFamily)
		{
			return (int)ipa.AddressFamily - (int)other.AddressFamily;
		}
		byte[] addressBytes = ipa.GetAddressBytes();
		byte[] addressBytes2 = other.GetAddressBytes();
		for (int i = 0; i < addressBytes.Length; i++)
		{
			if (addressBytes[i] != addressBytes2[i])
			{
				return (int)(addressBytes[i] - addressBytes2[i]);
			}
		}
		return 0;
	}
}
