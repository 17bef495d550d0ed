using System;
using System.Collections.Generic;

/// <summary>
/// A protocol profile: one Codec per index source name. Trained models come from ConfigLoader; a
/// flow's profile is built from its first payloads with AddObservation and compared with the
/// models by GetDivergence.
/// </summary>
public sealed class ConnectionInfo
{
    /// <summary>
    /// Transports a profile was seen on. The model file names them; they are OR-ed into a byte.
    /// </summary>
    [Flags]
    public enum TransportProtocol : byte { TCP = 1, UDP = 2, SCTP = 4 }

    private readonly string name;
    private readonly Dictionary<string, Codec> codecs;
    private readonly int number;
    private ulong total;
    private readonly HashSet<ushort> ports;
    private readonly Dictionary<ushort, int> portCounts;
    private byte transport;
    private readonly bool enabled;
    private readonly List<Dictionary<byte, int>> clientBytes;
    private readonly List<Dictionary<byte, int>> serverBytes;

    public ConnectionInfo(string name, Dictionary<string, Codec> codecs, int number, ulong total, HashSet<ushort> ports, Dictionary<ushort, int> portCounts, byte transport, bool enabled, List<Dictionary<byte, int>> clientBytes, List<Dictionary<byte, int>> serverBytes)
    {
        this.name = name;
        this.codecs = codecs;
        this.number = number;
        this.total = total;
        this.ports = ports;
        this.portCounts = portCounts;
        this.transport = transport;
        this.enabled = enabled;
        this.clientBytes = clientBytes;
        this.serverBytes = serverBytes;
    }

    /// <summary>
    /// An empty profile with one codec per index source name.
    /// </summary>
    public ConnectionInfo(string name, List<string> codecNames, bool enabled)
        : this(name, new Dictionary<string, Codec>(), 0, 0UL, new HashSet<ushort>(), new Dictionary<ushort, int>(), 0, enabled, new List<Dictionary<byte, int>>(), new List<Dictionary<byte, int>>())
    {
        foreach (string codecName in codecNames)
            GetCodec(codecName);
    }

    public string GetApplicationId()
    {
        return name;
    }

    /// <summary>
    /// Runs each index source over one payload slice and counts the bins it yields in the codec of
    /// its name. packetNumber counts the flow's payload packets from 0.
    /// </summary>
    public void AddObservation(byte[] data, int offset, int length, int packetNumber, Codec.FlowDirection direction, TransportProtocol transport, IEnumerable<IIndexSource> indexSources)
    {
        this.transport |= (byte)transport;
        this.total++;
        foreach (IIndexSource indexSource in indexSources)
        {
            Codec codec = GetCodec(indexSource.GetName());
            foreach (int bin in indexSource.EnumerateIndices(data, offset, length, DateTime.MinValue, direction, packetNumber))
                codec.Add(bin);
        }
    }

    public void Finish()
    {
        foreach (Codec codec in codecs.Values)
            codec.Finish();
    }

    /// <summary>
    /// Mean divergence of this profile's codecs from the model's codecs of the same name; codecs
    /// this profile has no bins in, or the model lacks, are left out. Lower is closer. A model for
    /// other transports, or nothing to compare, gives double.MaxValue.
    /// </summary>
    public double GetDivergence(ConnectionInfo model)
    {
        if (model.transport != 0 && (model.transport & transport) == 0)
            return double.MaxValue;
        double sum = 0;
        int compared = 0;
        foreach (Codec codec in codecs.Values)
        {
            Codec modelCodec;
            if (codec.GetCount() > 0 && model.codecs.TryGetValue(codec.GetName(), out modelCodec))
            {
                sum += codec.GetDivergence(modelCodec);
                compared++;
            }
        }
        return compared == 0 ? double.MaxValue : sum / compared;
    }

    private Codec GetCodec(string codecName)
    {
        Codec codec;
        if (!codecs.TryGetValue(codecName, out codec))
            codecs.Add(codecName, codec = new Codec(codecName, new double[Codec.CodecLimits.GetVectorSize()], 0UL, TimeSpan.Zero));
        return codec;
    }
}
