/*
 * Stores an inclusive span of addresses of one family as a first and a last address. The CIDR
 * constructor clears the host bits of the parsed address to get the first address, then sets them
 * to get the last. The other constructors take both ends directly and reject mixed families or a
 * reversed order. FormatCidr turns the span back into prefix notation.
 */
using System;
using System.Net;

internal sealed class IpRange : IComparable<IpRange>, IComparable<IPAddress>, IComparable<string>
{
	public IpRange(string subnet)
	{
		Tuple<IPAddress, byte> tuple = NetworkHelper.ParseCidr(subnet);
		// A full-length prefix (/32 for IPv4, /128 for IPv6) is a single address, so both ends are
		// the parsed address.
		if ((int)tuple.Item2 == tuple.Item1.GetAddressBytes().Length * 8)
		{
			this.lastAddress = tuple.Item1;
			this.firstAddress = this.lastAddress;
			return;
		}
		byte[] addressBytes = tuple.Item1.GetAddressBytes();
		byte item = tuple.Item2;
		for (int i = 0; i < addressBytes.Length; i++)
		{
			uint num = 255U;
			num <<= Math.Min(8, Math.Max(0, (i + 1) * 8 - (int)item));
			addressBytes[i] &= (byte)num;
		}
		this.firstAddress = new IPAddress(addressBytes);
		// Here the same array is ORed with 255 shifted right by the prefix bits in each byte. Byte
		// 3 gets 255 >> 2 = 63, so 64 | 63 = 127 and the last address is 192.168.1.127.
		for (int j = 0; j < addressBytes.Length; j++)
		{
			uint num2 = 255U;
			num2 >>= Math.Min(8, Math.Max(0, (int)item - j * 8));
			addressBytes[j] |= (byte)num2;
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
		// Two ranges compare as 0 unless both end comparisons share a sign, which happens when
		// this range lies wholly before or wholly after the other. In that case they are ordered
		// by first address.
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
		byte[] array = this.firstAddress.GetAddressBytes();
		byte[] array2 = this.lastAddress.GetAddressBytes();
		int num = 0;
		for (int i = 0; i < array.Length; i++)
		{
			if (num == 0)
			{
				int num2 = (int)(array2[i] - array[i]);
				while (num2 > 0)
				{
					num2 >>= 1;
					num++;
				}
			}
			else
			{
				num += 8;
			}
		}
		return this.firstAddress.ToString() + StringTable.Get(-1748549967) + (array.Length * 8 - num).ToString();
	}

	public override string ToString()
	{
		return this.FormatCidr();
	}

	private IPAddress firstAddress;

	private IPAddress lastAddress;
}
