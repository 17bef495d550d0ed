/*
 * Holds an inclusive span from firstAddress to lastAddress, built from CIDR text, from one
 * address, or from two endpoints of one family. The CompareTo overloads return 0 for overlapping
 * spans or for an address strictly inside the span, and otherwise the comparison of the start.
 * FormatCidr turns the span back into a start address and a prefix length.
 */
using System;
using System.Net;

internal sealed class IpRange : IComparable<IpRange>, IComparable<IPAddress>, IComparable<string>
{
	public IpRange(string subnet)
	{
		Tuple<IPAddress, byte> parsed = NetworkHelper.ParseCidr(subnet);
		if (parsed.Item2 == parsed.Item1.GetAddressBytes().Length * 8)
		{
			this.lastAddress = parsed.Item1;
			this.firstAddress = this.lastAddress;
			return;
		}
		byte[] addressBytes = parsed.Item1.GetAddressBytes();
		byte prefixLength = parsed.Item2;
		for (int i = 0; i < addressBytes.Length; i++)
		{
			uint mask = 255U;
			mask <<= Math.Min(8, Math.Max(0, (i + 1) * 8 - prefixLength));
			addressBytes[i] &= (byte)mask;
		}
		this.firstAddress = new IPAddress(addressBytes);
		for (int j = 0; j < addressBytes.Length; j++)
		{
			uint hostMask = 255U;
			// The host masks for /20 are 0x00, 0x00, 0x0F and 0xFF, so the last address is
			// 192.168.15.255.
			hostMask >>= Math.Min(8, Math.Max(0, prefixLength - j * 8));
			addressBytes[j] |= (byte)hostMask;
		}
		this.lastAddress = new IPAddress(addressBytes);
	}

	[Obsolete("Use TaldadexCommonNetFramework.Networking.IpRange instead")]
	public IpRange(IPAddress ipa)
	{
		this.firstAddress = ipa;
		this.lastAddress = ipa;
	}

	[Obsolete("Use TaldadexCommonNetFramework.Networking.IpRange instead")]
	public IpRange(IPAddress ipa_start, IPAddress ipa_end)
	{
		if (ipa_start.AddressFamily != ipa_end.AddressFamily)
		{
			throw new ArgumentException(StringTable.Get(-1748549879));
		}
		if (NetworkExtensions.CompareAddresses(ipa_end, ipa_start) < 0)
		{
			throw new ArgumentException(StringTable.Get(-1748549819));
		}
		this.firstAddress = ipa_start;
		this.lastAddress = ipa_end;
	}

	public int CompareTo(IpRange o)
	{
		// A span wholly before the other gives two negative comparisons, and one wholly after
		// gives two positive ones. Results on opposite sides mean the spans overlap and count as
		// equal.
		if (!this.SameSide(NetworkExtensions.CompareAddresses(this.firstAddress, o.lastAddress), NetworkExtensions.CompareAddresses(this.lastAddress, o.firstAddress)))
		{
			return 0;
		}
		return NetworkExtensions.CompareAddresses(this.firstAddress, o.firstAddress);
	}

	private bool SameSide(int i1, int i2)
	{
		return ((i1 > 0 && i2 > 0) || (i1 < 0 && i2 < 0)) || i1 == i2;
	}

	public int CompareTo(IPAddress ip)
	{
		if (NetworkExtensions.CompareAddresses(this.firstAddress, ip) != NetworkExtensions.CompareAddresses(this.lastAddress, ip))
		{
			return 0;
		}
		return NetworkExtensions.CompareAddresses(this.firstAddress, ip);
	}

	public int CompareTo(string subnet)
	{
		return this.CompareTo(IPAddress.Parse(subnet));
	}

	public string FormatCidr()
	{
		byte[] firstBytes = this.firstAddress.GetAddressBytes();
		byte[] lastBytes = this.lastAddress.GetAddressBytes();
		int hostBits = 0;
		for (int i = 0; i < firstBytes.Length; i++)
		{
			if (hostBits == 0)
			{
				int difference = lastBytes[i] - firstBytes[i];
				while (difference > 0)
				{
					difference >>= 1;
					hostBits++;
				}
			}
			else
			{
				hostBits += 8;
			}
		}
		return this.firstAddress.ToString() + StringTable.Get(-1748549967) + (firstBytes.Length * 8 - hostBits).ToString();
	}

	public override string ToString()
	{
		return this.FormatCidr();
	}

	private IPAddress firstAddress;

	private IPAddress lastAddress;
}
