using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using PacketParser.Packets;

/// <summary>
/// Wraps a lightweight flow and rebuilds the full ConversationFlow from a temporary capture file
/// only when its details are requested. Summary values always come from the wrapped flow.
/// </summary>
internal sealed class CachedFlow : IFlowListener, IFlow
{
    ConversationFlow cachedFlow;
    IFlow flow;
    IdleStreamGuard cacheGuard;
    System.Collections.Generic.ICollection<ConnectionInfo> setFilter;
    System.Collections.Generic.List<IIndexSource> protocolIdentifiers;
    bool identifyProtocols;
    System.Collections.Generic.IDictionary<string, int> protocolPorts;
    EndpointDomainTracker domainTracker;

    FlowPopularityTracker.StateChangeHandler stateChanged;

    internal CachedFlow(IFlow flow, IdleStreamGuard cachingProvider, System.Collections.Generic.ICollection<ConnectionInfo> setFilter, System.Collections.Generic.List<IIndexSource> protocolIdentifiers, bool identifyProtocols, System.Collections.Generic.IDictionary<string, int> protocolPorts)
    {
        cachedFlow = null;

        this.flow = flow;
        cacheGuard = cachingProvider;
        this.setFilter = setFilter;
        this.protocolIdentifiers = protocolIdentifiers;
        this.identifyProtocols = identifyProtocols;
        this.protocolPorts = protocolPorts;
        domainTracker = new EndpointDomainTracker();
    }

    public ConversationFlow GetFlow()
    {
        return cachedFlow;
    }

    /// <summary>
    /// The file name depends only on the five-tuple hash, so flows whose hashes collide share one
    /// file. Such a file can hold packets of other flows, which are filtered out below.
    /// </summary>
    ConversationFlow LoadFlow()
    {
        if (cachedFlow == null)
        {
            string fileName = System.IO.Path.GetTempPath() + StringTable.aun(-1748541846) + FiveTuple.GetHashCode().ToString(StringTable.aun(-1748541831)) + StringTable.aun(-1748541874);
            // An existing file is reused. Taking the lock waits until any writer still holding the
            // guard has finished copying.
            if (System.IO.File.Exists(fileName))
            {
                lock (cacheGuard)
                {
                    // waits until a concurrent writer has finished
                }
            }
            else if (cacheGuard.IsOpen())
            {
                lock (cacheGuard)
                {
                    try
                    {
                        // The order is required: the five-tuple is written to the guard first, and
                        // then the guard's output is copied into the file.
                        using (var metadata = cacheGuard.OpenWriteStream())
                        {
                            using (var indexWriter = new FlowIndexWriter<FlowUtils.FiveTuple>(metadata, true))
                            {
                                indexWriter.Write(this.FiveTuple);
                            }
                        }

                        using (var framestream = cacheGuard.OpenReadStream())
                        {
                            using (var fileStream = new System.IO.FileStream(fileName, System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.Read, 4096, System.IO.FileOptions.SequentialScan))
                            {
                                framestream.CopyTo(fileStream);
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // On failure the guard is shut down and the file is left unread. The flow
                        // is then rebuilt empty.
                        cacheGuard.Shutdown();
                        fileName = null;
                    }
                }
            }
            else
            {
                // A missing file and a closed guard mean the data cannot be recovered.
                throw new IdleStreamGuard.StreamTimeoutException();
            }
            cachedFlow = new ConversationFlow(flow.FiveTuple, setFilter, protocolIdentifiers, identifyProtocols, protocolPorts, domainTracker, false);

            if (fileName != null &&
                System.IO.File.Exists(fileName))
            {
                using (PacketPipeline packetStreamReader = new PacketPipeline(new PcapFile(fileName, 0), null, false))
                {
                    // Locks the new cachedFlow instance while the packets are replayed into it.
                    lock (GetFlow())
                    {
                        while (true)
                        {
                            PacketRecord packet = packetStreamReader.Dequeue();
                            if (packet == null)
                            {
                                break;
                            }
                            else if (packet.FiveTuple.Equals(flow.FiveTuple))
                            {
                                cachedFlow.ProcessPacket(packet);
                            }
                        }
                    }
                }
                // The file is recorded for later cleanup only after it has been read.
                CaptureFile.tempFiles.Add(fileName);
            }
        }
        return cachedFlow;
    }

    public long ApplicationLayerDataBytes => flow.ApplicationLayerDataBytes;

    public long ApplicationLayerDataBytesClient => flow.ApplicationLayerDataBytesClient;

    public long ApplicationLayerDataBytesServer => flow.ApplicationLayerDataBytesServer;

    public TimeSpan Duration => flow.Duration;

    public FlowUtils.FiveTuple FiveTuple => flow.FiveTuple;

    public TcpPacket.Flags Flags => flow.Flags;

    public byte FlagsRaw => flow.FlagsRaw;

    public IPEndPoint InitiatingEndPoint => flow.InitiatingEndPoint;

    public System.Collections.Generic.SortedList<CaptureFile, PacketRangeTracker> GetFileRanges()
    {
        return LoadFlow().GetFileRanges();
    }

    public double ProducerConsumerRatio => flow.ProducerConsumerRatio;

    /// <summary>
    /// Before loading, this returns a shared source instead of forcing a reload from disk.
    /// </summary>
    public IFrameSink GetFrameSink()
    {
        if (cachedFlow != null)
        {
            return LoadFlow().GetFrameSink();
        }
        return CachedSource.GetInstance(protocolIdentifiers, setFilter);
    }

    /// <summary>
    ///     Gets the state.
    /// </summary>
    public FlowUtils.AbstractFlow.FlowState State => flow.State;

    /// <summary>
    ///     Gets or sets a value indicating whether [initiating end point is confirmed].
    /// </summary>
    /// <value>
    ///     <c>true</c> if [initiating end point is confirmed]; otherwise, <c>false</c>.
    /// </value>
    public bool InitiatingEndPointConfirmed
    {
        get => flow.InitiatingEndPointConfirmed;
        set => throw new NotSupportedException();
    }

    public TimeSpan InitialRoundTripTime => flow.InitialRoundTripTime;

    /// <summary>
    ///     Gets the first payload size.
    /// </summary>
    /// <value>
    ///     The first payload size.
    /// </value>
    public ushort? GetFirstPayloadSize()
    {
        // Always returns null. The wrapped flow's value is not passed through.
        return default;
    }

    public void Subscribe(FlowPopularityTracker.StateChangeHandler handler)
    {
        FlowPopularityTracker.StateChangeHandler current = stateChanged;
        FlowPopularityTracker.StateChangeHandler previous;
        do
        {
            previous = current;
            FlowPopularityTracker.StateChangeHandler combined = (FlowPopularityTracker.StateChangeHandler)Delegate.Combine(previous, handler);
            current = Interlocked.CompareExchange<FlowPopularityTracker.StateChangeHandler>(ref stateChanged, combined, previous);
        }
        while ((object)current != previous);
    }

    public void Unsubscribe(FlowPopularityTracker.StateChangeHandler handler)
    {
        FlowPopularityTracker.StateChangeHandler current = stateChanged;
        FlowPopularityTracker.StateChangeHandler previous;
        do
        {
            previous = current;
            FlowPopularityTracker.StateChangeHandler remaining = (FlowPopularityTracker.StateChangeHandler)Delegate.Remove(previous, handler);
            current = Interlocked.CompareExchange<FlowPopularityTracker.StateChangeHandler>(ref stateChanged, remaining, previous);
        }
        while ((object)current != previous);
    }

    public void Refresh()
    {
        flow.Refresh();
        if (cachedFlow != null)
        {
            cachedFlow.Refresh();
        }
    }

    public long GetFrameCount()
    {
        return flow.GetFrameCount();
    }

    public long GetTotalBytes()
    {
        return flow.GetTotalBytes();
    }

    public DateTime GetStartTime()
    {
        return flow.GetStartTime();
    }

    public DateTime GetEndTime()
    {
        return flow.GetEndTime();
    }

    public EndPointKey GetServiceKey(bool reverse = false)
    {
        return flow.GetServiceKey(reverse);
    }

    /// <summary>
    /// Merges only into a flow that is already loaded; an argument without a flow adds nothing.
    /// </summary>
    public void Merge(IFlowListener rebuiltFlow)
    {
        if (cachedFlow == null &&
            rebuiltFlow.GetFlow() != null)
        {
            throw new InvalidOperationException();
        }
        if (rebuiltFlow.GetFlow() != null)
            cachedFlow.MergeFlow(rebuiltFlow.GetFlow());
    }
}
