/*
 * Parses address/prefix text and masks an address down to a network prefix, returning the result
 * in CIDR notation.
 */
using System;
using System.Net;
using System.Linq;

internal sealed class IpNetworkHelper
{
	public IpNetworkHelper()
		: base()
	{
	}

	public static Tuple<IPAddress, byte> ParseCidr(string cidr)
	{
		if (cidr.Contains("/"))
		{
			char[] separator = new char[1]
			{
				'/'
			};
			string[] parts = cidr.Split(separator);
			return new Tuple<IPAddress, byte>(IPAddress.Parse(parts[0]), byte.Parse(parts[1]));
		}
		IPAddress address = IPAddress.Parse(cidr);
		// Without a slash the prefix is the full address width: 32 for IPv4 and 128 for IPv6.
		return new Tuple<IPAddress, byte>(address, (byte)(address.GetAddressBytes().Length * 8));
	}

	public static string MaskAddress(IPAddress address, int prefixLength)
	{
		byte[] addressBytes = address.GetAddressBytes();
		// A negative prefix selects a default: 8, 16 or 24 by the first IPv4 byte, or 64 for IPv6.
		if (prefixLength < 0)
		{
			if (address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
			{
				if (addressBytes[0] < 128)
				{
					prefixLength = 8;
				}
				else if (addressBytes[0] < 192)
				{
					prefixLength = 16;
				}
				else
				{
					prefixLength = 24;
				}
			}
			else if (address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6)
			{
				prefixLength = 64;
			}
		}
		for (int i = 0; i < addressBytes.Length; i++)
		{
			uint mask = 255u;
			// Shifts out the host bits of byte i. With prefix 20, byte 2 shifts by 4 and keeps
			// 0xF0, while byte 3's shift of 12 is capped at 8, leaving 0.
			mask <<= System.Math.Min(8, System.Math.Max(0, (i + 1) * 8 - prefixLength));
			addressBytes[i] &= (byte)mask;
		}
		return new IPAddress(addressBytes).ToString() + "/" + prefixLength;
	}
}
