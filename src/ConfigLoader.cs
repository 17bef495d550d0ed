/*
 * Reads connection entries from an XML file and builds a ConnectionInfo for each entry, with its
 * ports, client and server byte positions, transport flags and codecs. The file must declare the
 * same vector size as Codec.CodecLimits. GetPrefixes breaks a comma-separated string into shorter
 * prefixes.
 */
using FlowUtils;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

internal sealed class ConfigLoader
{
    internal static IEnumerable<string> GetPrefixes(string s)
    {
        yield return s;
        // Yields s as given, then the trimmed text before each comma, from the last comma back.
        // For example, "a, b, c" gives "a, b, c", then "a, b", then "a". A comma at position 0
        // yields nothing.
        for (int index = s.LastIndexOf(','); index > 0; index = s.LastIndexOf(',', index - 1, index))
            yield return s.Substring(0, index).Trim();
    }

    internal static IEnumerable<ConnectionInfo> LoadEntries(string path, bool enabled)
    {
        XmlDocument doc = new XmlDocument();
        // With no resolver, external resources referenced by the document are not fetched.
        doc.XmlResolver = null;
        // The method is an iterator, so the file is loaded, and any parse or size error is thrown,
        // only when enumeration begins.
        doc.Load(path);
        string size = doc.DocumentElement.SelectSingleNode(StringTable.Get(-1748565136)).Attributes[StringTable.Get(-1748565174)].Value;
        ushort vectorSize = Codec.CodecLimits.GetVectorSize();
        // A size that differs from the codec vector size stops loading before any entry is
        // yielded.
        if (size != vectorSize.ToString())
            throw new Exception(StringTable.Get(-1748565342));
        foreach (XmlNode node in doc.DocumentElement.SelectNodes(StringTable.Get(-1748565365)))
        {
            // A missing node makes SelectSingleNode return null, so reading Value throws.
            string name = node.SelectSingleNode(StringTable.Get(-1748565257)).Value;
            // These parses use the current culture.
            int number = int.Parse(node.SelectSingleNode(StringTable.Get(-1748565253)).Value);
            ulong total = ulong.Parse(node.SelectSingleNode(StringTable.Get(-1748565289)).Value);
            Dictionary<string, Codec> codecs = new Dictionary<string, Codec>();
            HashSet<ushort> ports = new HashSet<ushort>();
            foreach (XmlNode portNode in node.SelectNodes(StringTable.Get(-1748565457)))
                ports.Add(ushort.Parse(portNode.InnerText));

            List<Dictionary<byte, int>> clientBytes = new List<Dictionary<byte, int>>();
            foreach (XmlNode byteNode in node.SelectNodes(StringTable.Get(-1748565497)))
            {
                int position = int.Parse(byteNode.SelectSingleNode(StringTable.Get(-1748565474)).Value);
                // Text is read as hex, so "1F" gives 31. Each byte becomes a one-entry map from
                // value to position, and list order follows document order.
                byte value = byte.Parse(byteNode.InnerText, NumberStyles.HexNumber);
                Dictionary<byte, int> entry = new Dictionary<byte, int>();
                entry.Add(value, position);
                clientBytes.Add(entry);
            }

            List<Dictionary<byte, int>> serverBytes = new List<Dictionary<byte, int>>();
            foreach (XmlNode byteNode in node.SelectNodes(StringTable.Get(-1748565405)))
            {
                int position = int.Parse(byteNode.SelectSingleNode(StringTable.Get(-1748565474)).Value);
                byte value = byte.Parse(byteNode.InnerText, NumberStyles.HexNumber);
                Dictionary<byte, int> entry = new Dictionary<byte, int>();
                entry.Add(value, position);
                serverBytes.Add(entry);
            }

            byte transport = 0;
            foreach (XmlNode transportNode in node.SelectNodes(StringTable.Get(-1748565382)))
                transport = (byte)(transport | (byte)Enum.Parse(typeof(ConnectionInfo.TransportProtocol), transportNode.InnerText));

            foreach (XmlNode codecNode in node.SelectNodes(StringTable.Get(-1748552112)))
            {
                string codecName = codecNode.SelectSingleNode(StringTable.Get(-1748565415)).Value;
                ulong count = ulong.Parse(codecNode.SelectSingleNode(StringTable.Get(-1748564545)).Value);
                long ticks = 0L;
                XmlNode ticksNode = codecNode.SelectSingleNode(StringTable.Get(-1748564585));
                // The ticks node is optional; if it is absent or empty, the duration is zero.
                if (ticksNode != null && ticksNode.Value != null && ticksNode.Value.Length > 0)
                    ticks = long.Parse(ticksNode.Value);
                XmlNodeList valueNodes = codecNode.SelectNodes(StringTable.Get(-1748563478));
                double[] values = new double[valueNodes.Count];
                for (int i = 0; i < values.Length; i++)
                    values[i] = double.Parse(valueNodes[i].InnerText, CultureInfo.InvariantCulture.NumberFormat);
                // Two codecs with the same name in one entry make Add throw.
                codecs.Add(codecName, new Codec(codecName, values, count, new TimeSpan(ticks)));
            }

            // Each entry gets a new, empty port-count map.
            yield return new ConnectionInfo(name, codecs, number, total, ports, new Dictionary<ushort, int>(), transport, enabled, clientBytes, serverBytes);
        }
    }
}
