using System.IO;
using System.Xml;
using System.Xml.Linq;
using System.Runtime.Serialization.Json;

internal sealed class JsonXmlConverter
{
    public JsonXmlConverter()
    {
    }

    public static XElement ReadJsonElement(Stream pstreamJSON)
    {
        // Default quotas limit the size and depth of the JSON accepted, and oversized input
        // throws.
        using (XmlReader reader = JsonReaderWriterFactory.CreateJsonReader(pstreamJSON, new XmlDictionaryReaderQuotas()))
        {
            return XElement.Load(reader);
        }
    }

    public static XmlDocument ReadJsonDocument(Stream pstreamJSON)
    {
        XmlDocument doc = new XmlDocument();
        // This reader is never disposed. The stream stays open and belongs to the caller.
        XmlReader jsonReader = JsonReaderWriterFactory.CreateJsonReader(pstreamJSON, new XmlDictionaryReaderQuotas());
        doc.Load(jsonReader);
        return doc;
    }

    static string ConvertToXml(string pinput)
    {
        MemoryStream stream = new MemoryStream();
        StreamWriter writer = new StreamWriter(stream);
        // WriteLine adds a newline after the JSON, which the JSON reader accepts as trailing
        // whitespace.
        writer.WriteLine(pinput);
        writer.Flush();
        // Rewind so the reader starts from the first byte written.
        stream.Position = 0;
        XmlDocument tree = ReadJsonDocument(stream);
        return tree.InnerXml;
    }

    /// <summary>
    /// The results are discarded, so only exceptions from bad samples are observable.
    /// </summary>
    public static void RunSamples()
    {
        ConvertToXml(StringTable.aun(-1748553420));
        ConvertToXml(StringTable.aun(-1748553472));

        ConvertToXml(StringTable.aun(-1748553366));
        ConvertToXml(StringTable.aun(-1748553391));

        ConvertToXml(StringTable.aun(-1748553584));
    }
}
