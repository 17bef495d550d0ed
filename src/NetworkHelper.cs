/*
 * Static helpers for IP addresses: a byte hash, address ordering, a subnet test, and parsing and
 * formatting of address/prefix notation, plus opening a CryptoStream over a file through a routine
 * from ResourceLoader.OpenStore(). The subnet test and the formatter share one masking scheme: for
 * each byte, the number of prefix bits falling inside it decides how far a 0xff mask is shifted.
 * The methods keep no state and do not call each other.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography;

internal sealed class NetworkHelper
{
    /// <summary>
    /// XORs each byte shifted left by (i*8) mod 25 bits, so shifts run 0, 8, 16, 24, 7, 15, 23, 6
    /// and later bytes overlap earlier ones; an empty list gives 0, and a byte of 128 or more at
    /// index 3 sets the sign bit.
    /// </summary>
    public static Int32 XorFold(IList<byte> @data)
    {
        Int32 hash = 0; Int32 i;
        for (i = 0; i < @data.Count; i++) { hash ^= (@data[i] << i * 8 % 25); }
        return hash; 
    }
        
        
    public static Int32 CompareIps(IPAddress @ip1, IPAddress @ip2) 
        => NetworkExtensions.CompareAddresses(@ip1, @ip2); 
     
    public static CryptoStream OpenEncryptedStream(System.IO.FileStream @fs, Boolean @encrypt, UInt64 @key) 
        => (CryptoStream)ResourceLoader.OpenStore().InvokeFunction(ResourceLoader.GetResourceStream(),"T9h>+<c\\?H*d-%G$u6U<%zXJm.n6T<&x\u0060F+`t\u002FQO]",new Object[]{@fs,@encrypt,@key});

    /// <summary>
    /// Returns false for mixed address families, then compares only the network bits of each byte.
    /// </summary>
    public static Boolean InSameSubnet(IPAddress @network1, IPAddress @network2, Byte @prefix) {
        if (@network1.AddressFamily != @network2.AddressFamily) { return false; }

        Byte[] n1_b = @network1.GetAddressBytes(), n2_b = @network2.GetAddressBytes();
        for (Int32 i = 0; i < n1_b.Length; i++)
        {
            UInt32 mask = 0xffU;
            // The mask covers host bits, which the OR sets to 1 on both sides; with prefix 20,
            // byte 0 uses mask 0 (all bits compared), byte 2 uses 0x0f (top four bits compared)
            // and byte 3 uses 0xff (ignored).
            mask >>= Math.Min(8, Math.Max(0, @prefix - i * 8));
            if ((n1_b[i] | mask) != (n2_b[i] | mask)) { return false; }
        }
        return true;
    }

    /// <summary>
    /// Without a slash the prefix is the full address length, 32 for IPv4 and 128 for IPv6; parse
    /// errors from IPAddress.Parse or Byte.Parse propagate to the caller.
    /// </summary>
    public static Tuple<IPAddress, Byte> ParseCidr(String @networkaddress) => @networkaddress.Contains("/") 
        ? new Tuple<IPAddress, Byte>(IPAddress.Parse(@networkaddress.Split('/')[0]), Byte.Parse(@networkaddress.Split('/')[1])) 
        : new Tuple<IPAddress, Byte>(IPAddress.Parse(@networkaddress), (Byte)(IPAddress.Parse(@networkaddress).GetAddressBytes().Length * 8));

    public static String FormatCidr(IPAddress @networkaddress, Int32 @prefix)
    {
        Byte[] networkAddress = @networkaddress.GetAddressBytes();
        // A negative prefix picks a classful default for IPv4 by first octet (below 128 gives 8,
        // below 192 gives 16, otherwise 24) and 64 for IPv6.
        if (@prefix < 0)
        {
            if (@networkaddress.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
            {
                if (networkAddress[0] < 128)
                    @prefix = 8;
                else if (networkAddress[0] < 192)
                    @prefix = 16;
                else
                    @prefix = 24;
            }
            else if (@networkaddress.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6)
            {
                @prefix = 64;
            }
        }

        for (Int32 i = 0; i < networkAddress.Length; i++)
        {
            UInt32 mask = 0xffu;
            mask <<= Math.Min(8, Math.Max(0, (i + 1) * 8 - @prefix));
            networkAddress[i] = (Byte)(networkAddress[i] & mask);
        }
            
        return new IPAddress(networkAddress)+"/"+@prefix;
    }
}
