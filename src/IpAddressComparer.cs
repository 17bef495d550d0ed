using System.Collections.Generic;
using System.Net;

/// <summary>
/// Orders addresses by family, then byte by byte, for the host tables.
/// </summary>
internal sealed class IpAddressComparer : IComparer<IPAddress>
{
    public int Compare(IPAddress x, IPAddress y)
    {
        return NetworkExtensions.CompareAddresses(x, y);
    }
}
