using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

/// <summary>
/// Writes an item to a stream as the XmlSerializer writes it, the form that the FlowUtils types
/// are attributed for. The stream is closed with the writer unless leaveOpen is set.
/// </summary>
internal sealed class FlowIndexWriter<T> : IDisposable
{
    private XmlWriter writer;

    public FlowIndexWriter(Stream s, bool leaveOpen)
    {
        writer = XmlWriter.Create(s, new XmlWriterSettings { CloseOutput = !leaveOpen });
    }

    public void Write(T item)
    {
        new XmlSerializer(typeof(T)).Serialize(writer, item);
    }

    public void Dispose()
    {
        writer.Dispose();
    }
}
