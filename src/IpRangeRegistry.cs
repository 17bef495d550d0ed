/*
 * Holds a sorted map from subnet to range entry, filled from IPv4 and IPv6 record lists, and
 * answers address lookups against it. GetInstance returns the last registry constructed.
 * LoadRanges and Find both lock the map. Every IpRangeEntry shares one static ASN-to-organization
 * cache, so the first organization name stored for an ASN is reused by later entries with that
 * ASN.
 */
using Microsoft.VisualBasic;
using System.Collections.Generic;
using System.Net;

public sealed class IpRangeRegistry
{
    public IpRangeRegistry(bool isEnabled)
    {
        IsEnabled = isEnabled;
        m_ranges = new SortedDictionary<IpSubnet, IpRangeEntry>();
        // Each new registry replaces the static instance; GetInstance returns null until one is
        // constructed.
        instance = this;
    }

    static IpRangeRegistry()
    {
    }

    public static IpRangeRegistry GetInstance()
    {
        return instance;
    }

    /// <summary>
    /// In each record, fields 0, 1 and 2 are subnet text, ASN and organization.
    /// SortedDictionary.Add throws on a subnet already present, which ends the load with the
    /// earlier records kept.
    /// </summary>
    public void LoadRanges(string ipv4List, string ipv6List)
    {
        lock (m_ranges)
        {
            foreach (IList<string> item in CsvLineReader.SplitRecords(ipv4List, true, null))
            {
                IpSubnet subnet = new IpSubnet(item[0]);
                IpRangeEntry entry = new IpRangeEntry(subnet, int.Parse(item[1]), item[2]);
                m_ranges.Add(subnet, entry);
            }

            foreach (IList<string> ipv6Record in CsvLineReader.SplitRecords(ipv6List, true, null))
            {
                IpSubnet ipv6Subnet = new IpSubnet(ipv6Record[0]);
                IpRangeEntry ipv6Entry = new IpRangeEntry(ipv6Subnet, int.Parse(ipv6Record[1]), ipv6Record[2]);
                m_ranges.Add(ipv6Subnet, ipv6Entry);
            }
        }
    }

    public IpRangeEntry Find(string ipString)
    {
        return this.Find(IPAddress.Parse(ipString));
    }

    /// <summary>
    /// The address is wrapped in an IpSubnet key; whether it finds a stored range depends on how
    /// IpSubnet keys compare. Returns null when nothing matches.
    /// </summary>
    public IpRangeEntry Find(IPAddress ipAddr)
    {
        IpSubnet addrKey = new IpSubnet(ipAddr);
        lock (m_ranges)
        {
            if (m_ranges.ContainsKey(addrKey))
            {
                return m_ranges[addrKey];
            }

            return null;
        }
    }

    public string GetName(IPAddress ipAddr)
    {
        IpRangeEntry entry = this.Find(ipAddr);
        if (entry != null)
        {
            return entry.Subnet.FormatNotation();
        }
        return IpNetworkHelper.MaskAddress(ipAddr, -1);
    }

    public sealed class IpRangeEntry
    {
        public readonly int Asn;
        public readonly string Organization;
        public readonly IpSubnet Subnet;

        /// <summary>
        /// Example: "XY1234 Some Org" has its first space at position 7. That gives Asn 1234 from
        /// characters 3 to 6 and the organization "Some Org". Without a space, the rest from
        /// position 3 is the ASN, and the organization stays empty and uncached.
        /// </summary>
        public IpRangeEntry(IPAddress prefix, IPAddress prefixMask, string line)
        {
            Subnet = new IpSubnet(prefix, prefixMask);
            int index = Strings.InStr(line, " ", CompareMethod.Binary);
            if (index != 0)
            {
                Asn = int.Parse(Strings.Mid(line, 3, index - 3));
                lock (stringDictionary)
                {
                    if (stringDictionary.ContainsKey(Asn))
                    {
                        Organization = stringDictionary[Asn];
                    }
                    else
                    {
                        Organization = Strings.Mid(line, index + 1);
                        stringDictionary.Add(Asn, Organization);
                    }
                    return;
                }
            }

            Asn = int.Parse(Strings.Mid(line, 3));
            Organization = string.Empty;
        }

        public IpRangeEntry(IpSubnet prefix, int asn, string organization)
        {
            Subnet = prefix;
            this.Asn = asn;
            lock (stringDictionary)
            {
                if (stringDictionary.ContainsKey(asn))
                {
                    this.Organization = stringDictionary[asn];
                }
                else
                {
                    this.Organization = organization;
                    stringDictionary.Add(asn, organization);
                }
            }
        }

        private static Dictionary<int, string> stringDictionary = new Dictionary<int, string>();

        /// <summary>
        /// Shows only the ASN after a slash, not the subnet or organization.
        /// </summary>
        public override string ToString()
        {
            return "/" + Asn.ToString();
        }
    }

    private SortedDictionary<IpSubnet, IpRangeEntry> m_ranges;
    private static IpRangeRegistry instance;
    public bool IsEnabled;
}
