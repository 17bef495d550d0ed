using System;
using System.Net;

internal static class CommonExtensions
{
	/// <summary>
	/// Formats the time as UTC with local time appended. If the local conversion fails, only the
	/// UTC form is returned.
	/// </summary>
	public static string FormatTimestamp(this DateTime timestamp)
	{
		string utc = timestamp.ToUniversalTime().ToString(StringTable.Get(-1748550695));
		string result;
		try
		{
			string local = timestamp.ToLocalTime().ToString(StringTable.Get(-1748550912));
			result = utc + StringTable.Get(-1748550883) + local + StringTable.Get(-1748537584);
		}
		catch
		{
			result = utc;
		}
		return result;
	}

	/// <summary>
	/// Orders first by address family and then byte by byte. Both addresses must be non-null.
	/// </summary>
	public static int CompareAddresses(this IPAddress ipa, IPAddress other)
	{
		if (ipa.AddressFamily != other.AddressFamily)
		{
			return (int)ipa.AddressFamily - (int)other.AddressFamily;
		}
		byte[] addressBytes = ipa.GetAddressBytes();
		byte[] otherBytes = other.GetAddressBytes();
		for (int i = 0; i < addressBytes.Length; i++)
		{
			if (addressBytes[i] != otherBytes[i])
			{
				return addressBytes[i] - otherBytes[i];
			}
		}
		return 0;
	}
}
