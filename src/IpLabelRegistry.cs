/*
 * Maps IP subnets to text labels loaded from CSV text and returns the label for an address.
 * LoadLabels first builds a map from location id to label, then for each network row stores the
 * label found by its second column, or failing that its third, under a subnet key. Both loading
 * and lookup lock the sorted map; the most recently constructed registry is what Instance returns.
 */
using System.Net;
using System.Net.Sockets;
using System.Collections.Generic;

internal sealed class IpLabelRegistry
{
	private static IpLabelRegistry instance;

	public bool IsEnabled;

	private SortedDictionary<IpSubnet, string> labels;

	public IpLabelRegistry(bool enabled)
		: base()
	{
		IsEnabled = enabled;
		labels = new SortedDictionary<IpSubnet, string>();
		instance = this;
	}

	public static IpLabelRegistry Instance()
	{
		return instance;
	}

	public void LoadLabels(string locationsCsv, IEnumerable<string> networkCsvs)
	{
		Dictionary<string, string> geoips = new Dictionary<string, string>();
		foreach (IList<string> geoip in CsvLineReader.SplitRecords(locationsCsv, true, null))
		{
			// The label is the fifth and sixth fields joined by a space; a repeated location id
			// throws from Dictionary.Add.
			geoips.Add(geoip[0], geoip[4] + " " + geoip[5]);
		}
		lock (labels)
		{
			foreach (string item in networkCsvs)
			{
				foreach (IList<string> subNet in CsvLineReader.SplitRecords(item, true, null))
				{
					IpSubnet key = new IpSubnet(subNet[0]);
					if (geoips.ContainsKey(subNet[1]))
					{
						// A subnet that appears twice throws from SortedDictionary.Add; rows whose
						// ids match no location are skipped.
						labels.Add(key, geoips[subNet[1]]);
					}
					else if (geoips.ContainsKey(subNet[2]))
					{
						labels.Add(key, geoips[subNet[2]]);
					}
				}
			}
		}
	}

	public string GetLabel(IPAddress address)
	{
		// When disabled or when no key matches, the result is an empty string, never null.
		if (!IsEnabled)
		{
			return string.Empty;
		}
		IpSubnet key = new IpSubnet(address);
		lock (labels)
		{
			if (labels.ContainsKey(key))
			{
				return labels[key];
			}
			return string.Empty;
		}
	}
}
