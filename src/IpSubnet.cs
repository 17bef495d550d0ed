/*
 * Represents an inclusive range of addresses, built from CIDR text, from one address, or from
 * explicit bounds that must share a family and be in order. The comparisons treat any overlap as
 * equality, so a range compares 0 to every address it holds and to every range it shares an
 * address with; otherwise ranges order by first address.
 */
using System;
using System.Net;

public sealed class IpSubnet: IComparable<IpSubnet>, IComparable<IPAddress>, IComparable<String> {
  private IPAddress firstAddress;
  private IPAddress lastAddress;
  
  public IpSubnet(string cidr) {
    Tuple<IPAddress, byte> parsed = IpNetworkHelper.ParseCidr(cidr);
    if(parsed.Item2 == parsed.Item1.GetAddressBytes().Length * 8) {
      this.firstAddress = parsed.Item1;
      this.lastAddress = this.firstAddress;
      return;
    }
    byte[] bytes = parsed.Item1.GetAddressBytes();
    byte prefixLength = parsed.Item2;
    for(int i = 0, mask = 255; i < bytes.Length; i++, mask = 255) {
      mask <<= Math.Min(8, Math.Max(0, (i + 1) * 8 - prefixLength));
      bytes[i] &= (byte)mask;
    }
    this.firstAddress = new IPAddress(bytes);
    for(int i = 0; i < bytes.Length; i++) {
      int hostMask = 255;
      int networkBits = Math.Max(0, prefixLength - i * 8);
      if(networkBits >= 8) {
        hostMask = 0;
      } else {
        hostMask >>= networkBits;
      }
      bytes[i] |= (byte)hostMask;
    }
    this.lastAddress = new IPAddress(bytes);
  }
  
  public IpSubnet(IPAddress address) {
    this.firstAddress = address;
    this.lastAddress = address;
  }
  
  public IpSubnet(IPAddress first, IPAddress last) {
    if(first.AddressFamily != last.AddressFamily) {
      throw new System.ArgumentException(StringTable.Get(-1748549879));
    }
    if(CommonExtensions.CompareAddresses(last, first) < 0) {
      throw new System.ArgumentException(StringTable.Get(-1748549819));
    }
    this.firstAddress = first;
    this.lastAddress = last;
  }
  
  public int CompareTo(IpSubnet other) {
    if(!IsDisjoint(CommonExtensions.CompareAddresses(firstAddress, other.lastAddress), CommonExtensions.CompareAddresses(lastAddress, other.firstAddress))) {
      return 0;
    }
    return CommonExtensions.CompareAddresses(firstAddress, other.firstAddress);
  }
  
  private bool IsDisjoint(int firstComparison, int lastComparison) {
    if(firstComparison <= 0 || lastComparison <= 0) {
      if(firstComparison >= 0 || lastComparison >= 0) {
        return firstComparison == lastComparison;
      }
    }
    return true;
  }
  
  /// <summary>
  /// The two bound comparisons differ, or are both 0, exactly when the address lies inside the
  /// range, giving 0; otherwise their shared sign says whether the range lies above or below the
  /// address.
  /// </summary>
  public int CompareTo(IPAddress address) {
    if(CommonExtensions.CompareAddresses(firstAddress, address) != CommonExtensions.CompareAddresses(lastAddress, address)) {
      return 0;
    }
    return CommonExtensions.CompareAddresses(firstAddress, address);
  }
  
  public int CompareTo(string address) {
    return CompareTo(IPAddress.Parse(address));
  }
  
  public string FormatNotation() {
    int hostBits, i;
    byte[] firstBytes = firstAddress.GetAddressBytes();
    byte[] lastBytes = lastAddress.GetAddressBytes();
    for(hostBits = 0, i = 0; i < firstBytes.Length; i++) {
      if(hostBits == 0) {
        int difference = lastBytes[i] - firstBytes[i];
        while(difference > 0) {
          difference >>= 1;
          hostBits++;
        }
      } else {
        hostBits += 8;
      }
    }
    return firstAddress.ToString() + StringTable.Get(-1748549967) + (firstBytes.Length * 8 - hostBits).ToString();
  }
  
  public override string ToString() {
    return FormatNotation();
  }
}
