/*
 * Holds two integer bounds, Start and End, as a mutable value type.
 */
using System.Net.NetworkInformation;
using System.Security.Cryptography.X509Certificates;

internal struct PortRange
{
    public int Start, End;
}
