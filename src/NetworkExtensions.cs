/*
 * Formats a time as UTC text followed by local time, falling back to UTC alone if the local
 * conversion throws, and orders IP addresses by family, then byte by byte.
 */
using System;
using System.Net;

internal static class NetworkExtensions
{
    public static string ToDualTimeString(this DateTime dt)
    {
        DateTime utc = dt.ToUniversalTime();
        string UtcString = utc.ToString(StringTable.aun(-1748550695));
        try
        {
            DateTime local = dt.ToLocalTime();
            string LocalString = local.ToString(StringTable.aun(-1748550912));
            return string.Concat(UtcString, StringTable.aun(-1748550883), LocalString, StringTable.aun(-1748537584));
        }
        catch
        {
            return UtcString;
        }
    }

    public static int CompareAddresses(this IPAddress x, IPAddress y)
    {
        if (x.AddressFamily != y.AddressFamily)
            return (int) x.AddressFamily - (int) y.AddressFamily;
        byte[] xbs = x.GetAddressBytes();
        byte[] ybs = y.GetAddressBytes();
        for (int i = 0; i < xbs.Length; ++i)
        {
            if (xbs[i] != ybs[i])
                return xbs[i] - ybs[i];
        }

        return 0;
    }
}
