using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using PacketParser;
using PacketParser.Packets;

/// <summary>
///     Represents an implementation of a flow parser.
/// </summary>
internal sealed partial class FlowDispatcher : IFrameTransformer, IDisposable
{
    /// <summary>
    /// One bounded queue per worker. A given five-tuple always hashes to the same queue, so all
    /// packets of a flow reach one worker in arrival order.
    /// </summary>
    BlockingCollection<PacketRecord>[] packetQueues;

    Task[] workers;

    /// <summary>
    /// Unbounded. It is completed only after every worker task ends, and Transform consumes it.
    /// </summary>
    BlockingCollection<ConversationFlow> flowQueue;

    /// <summary>
    ///     The reconstructors.
    /// </summary>
    System.Collections.Generic.List<System.Func<System.Collections.Generic.List<HostStatistics>>> reconstructors;

    bool parseAllPackets;

    long totalBytes;
    EventHandler completed;
    readonly System.Collections.Generic.ICollection<CaptureFile> files;
    readonly ConcurrentBag<Tuple<IPAddress, string>> dnsMappings;

    internal FlowDispatcher(
        System.Collections.Generic.ICollection<CaptureFile> infiles,
        int processingRoutines,
        bool buildReconstructors,
        bool parseAllPackets,
        int maxFifoPerConsumer = 3000)
    {
        // The collection is kept by reference, so later changes to it show up in GetFiles and the
        // time range.
        files = infiles;
        this.parseAllPackets = parseAllPackets;
        if (buildReconstructors)
        {
            reconstructors = new System.Collections.Generic.List<System.Func<System.Collections.Generic.List<HostStatistics>>>();
        }
        else
        {
            reconstructors = null;
        }

        workers = new Task[processingRoutines];
        packetQueues = new BlockingCollection<PacketRecord>[processingRoutines];
        flowQueue = new BlockingCollection<ConversationFlow>();
        for (int i = 0; i < processingRoutines; i++)
        {
            // The total buffer is split evenly across workers, so each queue has capacity
            // maxFifoPerConsumer / processingRoutines. With 3000 and 4 workers that is 750 each.
            // If there are more workers than the total, the capacity is 0 and the constructor
            // throws. Zero workers throws DivideByZeroException.
            packetQueues[i] = new BlockingCollection<PacketRecord>(maxFifoPerConsumer / processingRoutines);
        }
        totalBytes = 0;
        foreach (CaptureFile file in infiles)
        {
            // The file sizes add up to the denominator for GetProgressPercent.
            totalBytes += file.GetFile().Length;
        }
        dnsMappings = new ConcurrentBag<Tuple<IPAddress, string>>();
    }

    /// <summary>
    /// Lock-free add. The loop retries Combine until no other thread has replaced the delegate in
    /// between.
    /// </summary>
    public void AddCompletedHandler(EventHandler handler)
    {
        EventHandler current = this.completed;
        EventHandler previous;
        do
        {
            previous = current;
            EventHandler combined = (EventHandler)Delegate.Combine(previous, handler);
            current = Interlocked.CompareExchange<EventHandler>(ref this.completed, combined, previous);
        }
        while (current != previous);
    }

    public void RemoveCompletedHandler(EventHandler handler)
    {
        EventHandler current = this.completed;
        EventHandler previous;
        do
        {
            previous = current;
            EventHandler remaining = (EventHandler)Delegate.Remove(previous, handler);
            current = Interlocked.CompareExchange<EventHandler>(ref this.completed, remaining, previous);
        }
        while (current != previous);
    }

    /// <summary>
    ///     Gets the input files.
    /// </summary>
    /// <value>
    ///     The input files.
    /// </value>
    public ICollection<CaptureFile> GetFiles()
    {
        return files;
    }

    /// <summary>
    ///     Gets the dNS mappings.
    /// </summary>
    /// <value>
    ///     The dNS mappings.
    /// </value>
    public ConcurrentBag<Tuple<IPAddress, string>> GetAddressNames()
    {
        return dnsMappings;
    }

    public DateTime GetEarliestStart()
    {
        // Start times of DateTime.MinValue are treated as unknown and skipped. With no usable file
        // the result stays DateTime.MaxValue.
        DateTime earliestDateTime = DateTime.MaxValue;
        foreach (CaptureFile file in GetFiles())
        {
            if (file.GetStartTime() < earliestDateTime && file.GetStartTime() > DateTime.MinValue)
            {
                earliestDateTime = file.GetStartTime();
            }
        }
        return earliestDateTime;
    }

    public DateTime GetLatestEnd()
    {
        // End times of DateTime.MaxValue are treated as unknown. With no usable file the result
        // stays DateTime.MinValue.
        DateTime latestDateTime = DateTime.MinValue;
        foreach (CaptureFile file in GetFiles())
        {
            if (file.GetEndTime() > latestDateTime && file.GetEndTime() < DateTime.MaxValue)
            {
                latestDateTime = file.GetEndTime();
            }
        }
        return latestDateTime;
    }

    public long GetTotalBytes()
    {
        return totalBytes;
    }

    internal void StartReading(bool anonymize, bool parseDns)
    {
        FlowTaskContext context = new FlowTaskContext();
        context.owner = this;
        context.anonymize = anonymize;
        context.parseDns = parseDns;
        context.position = 0;
        Task.Run(new Action(context.ReadAllFiles));
    }

    void DispatchPacket(CaptureRecord packetArrivalData, bool parseDns)
    {
        Frame frame = new Frame(packetArrivalData.GetHeader().GetTimestamp(), packetArrivalData.GetPayload(), PacketFactory.GetPacketType(packetArrivalData.GetHeader().GetSource().GetDataLinkType()), (long)packetArrivalData.GetHeader().GetFrameNumber(), false, true);
        // DNS mappings are only collected when DNS parsing is requested.
        if (parseDns)
        {
            ExtractDnsMappings(frame);
        }
        PacketRecord flowPacket = new PacketRecord(packetArrivalData, frame);
        // Packets without a five-tuple are dropped and never queued.
        if (flowPacket.FiveTuple != null)
        {
            // Add blocks while the chosen worker's queue is full, which applies back pressure to
            // the reader.
            packetQueues[GetWorkerIndex(flowPacket.FiveTuple)].Add(flowPacket);
        }
    }

    internal void StartDispatch(System.TimeSpan tcpTimeout, System.TimeSpan otherTimeout, int lruCapacity)
    {
        StartDispatchTasks(false, tcpTimeout, otherTimeout, false, null, null, null, lruCapacity);
    }

    internal void StartDispatchTasks(
       bool anonymize,
       System.TimeSpan tcpTimeout,
       System.TimeSpan otherTimeout,
       bool identifyProtocols,
       System.Collections.Generic.ICollection<ConnectionInfo> setFilter,
       System.Collections.Generic.List<IIndexSource> protocolIdentifiers,
       System.Collections.Generic.IDictionary<string, int> protocolPorts,
       int lruCapacity)
    {
        DispatchContext context = new DispatchContext();
        context.maxCount = lruCapacity;
        context.filters = setFilter;
        context.processors = protocolIdentifiers;
        context.identifyProtocols = identifyProtocols;
        context.protocolPorts = protocolPorts;
        context.tcpTimeout = tcpTimeout;
        context.otherTimeout = otherTimeout;
        context.owner = this;
        context.anonymize = anonymize;
        context.domainTracker = new EndpointDomainTracker();
        // All workers share one context, so filters, protocol ports and the domain tracker are shared across
        // threads. Each worker waits on its queue, so it gets its own thread rather than holding one
        // of the pool's.
        for (int i = 0; i < workers.Length; i++)
        {
            WorkerContext worker = new WorkerContext();
            worker.context = context;
            worker.queue = packetQueues[i];
            workers[i] = Task.Factory.StartNew(new Action(worker.ProcessQueue), TaskCreationOptions.LongRunning);
        }
    }

    public int GetProgressPercent()
    {
        // The 100L factor forces the multiplication into long arithmetic before dividing. For
        // example, 5 of 20 bytes read gives 25. Zero total bytes throws DivideByZeroException.
        return (int)((100L * GetFiles().Sum(file => file.GetLength())) / totalBytes);
    }

    /// <summary>
    /// Hands the packets to the workers by five-tuple and then, also after an error, tells the
    /// workers that no more will come.
    /// </summary>
    internal void Dispatch(IEnumerable<PacketRecord> packets)
    {
        try
        {
            foreach (PacketRecord packet in packets)
            {
                packetQueues[GetWorkerIndex(packet.FiveTuple)].Add(packet);
            }
        }
        finally
        {
            foreach (BlockingCollection<PacketRecord> queue in packetQueues)
            {
                queue.CompleteAdding();
            }
        }
    }

    void EnqueueFlow(ConversationFlow flow)
    {
        // Flows with no application payload are kept only when every packet is to be parsed.
        if (parseAllPackets
            || flow.ApplicationLayerDataBytes > 0)
        {
            flowQueue.Add(flow);
        }
    }

    int GetWorkerIndex(FlowUtils.FiveTuple packetFiveTuple)
    {
        // GetHashCode can be negative. Adding the length and taking the modulo again maps the
        // index into 0..n-1. For example, -7 with 4 workers gives ((-3)+4)%4 = 1.
        return (packetFiveTuple.GetHashCode() % workers.Length + workers.Length) % workers.Length;
    }

    public void Dispose()
    {
        flowQueue.Dispose();
        foreach (BlockingCollection<PacketRecord> queue in packetQueues)
        {
            queue.Dispose();
        }
    }

    /// <summary>
    /// The argument is ignored. Flows come from the worker queues, and enumeration ends only once
    /// all workers finish and adding is completed.
    /// </summary>
    public IEnumerable<ConversationFlow> Transform(IEnumerable<PacketRecord> packets = null)
    {
        // The order matters: the queue is completed first so that consumers end, and only then is
        // Completed raised.
        Task.WhenAll(workers).
             ContinueWith(CompleteFlows).
             ContinueWith(RaiseCompleted);

        return flowQueue.GetConsumingEnumerable();
    }

    public void Stop()
    {
    }

    public System.Collections.Generic.IEnumerable<HostStatistics> GetMergedResults()
    {
        if (reconstructors == null)
        {
            return new HostStatistics[] { };
        }
        System.Collections.Generic.Dictionary<string, HostStatistics> hostsByAddress = new System.Collections.Generic.Dictionary<string, HostStatistics>();
        // Merges per-host results by address text. The first entry for an address absorbs the
        // later ones.
        lock (reconstructors)
        {
            foreach (System.Func<System.Collections.Generic.List<HostStatistics>> reconstructor in reconstructors)
            {
                foreach (HostStatistics host in reconstructor.Invoke())
                {
                    if (hostsByAddress.ContainsKey(host.GetAddressText()))
                    {
                        hostsByAddress[host.GetAddressText()].MergeFrom(host);
                    }
                    else
                    {
                        hostsByAddress.Add(host.GetAddressText(), host);
                    }
                }
            }
        }
        return hostsByAddress.Values;
    }

    void ExtractDnsMappings(PacketParser.Frame frame)
    {
        DnsPacket dns = null;
        foreach (AbstractPacket packet in frame.PacketList)
        {
            // Scanning stops at the first raw, TCP or SCTP layer, so only DNS carried directly
            // over UDP is recognised.
            if (packet is RawPacket)
            {
                break;
            }
            else if (packet is TcpPacket)
            {
                break;
            }
            else if (packet is UdpPacket)
            {
                // keep on parsing, known DNS ports
            }
            else if (packet is DnsPacket)
            {
                dns = (DnsPacket)packet;
                break;
            }
            else if (packet is SctpPacket)
            {
                break;
            }
            //keep on parsing, packet is not DNS yet
        }

        if (dns != null &&
            dns.AnswerRecords != null &&
            dns.AnswerRecords.Length > 0)
        {
            System.Collections.Generic.SortedSet<string> names = new System.Collections.Generic.SortedSet<string>();
            System.Collections.Generic.HashSet<IPAddress> ips = new System.Collections.Generic.HashSet<IPAddress>();

            foreach (DnsPacket.ResourceRecord record in dns.AnswerRecords)
            {
                // Records of type 12 are skipped.
                if (record.Type != 12)
                {
                    if (record.DNS != null)
                    {
                        names.Add(record.DNS);
                    }
                    if (record.PrimaryName != null)
                    {
                        names.Add(record.PrimaryName);
                    }
                    if (record.IP != null)
                    {
                        ips.Add(record.IP);
                    }
                }
            }

            // Every address is paired with every name in the same answer set. For example, 2
            // addresses and 3 names add 6 tuples.
            foreach (IPAddress ip in ips)
            {
                foreach (string name in names)
                {
                    GetAddressNames().Add(new Tuple<IPAddress, string>(ip, name));
                }
            }
        }
    }

    void CompleteFlows(Task task)
    {
        flowQueue.CompleteAdding();
    }

    void RaiseCompleted(Task task)
    {
        completed?.Invoke(this, new System.EventArgs());
    }

    private sealed partial class FlowTaskContext
    {
        public FlowDispatcher owner;
        public bool anonymize;
        public long position;
        public bool parseDns;
        public Action<CaptureRecord> emit;

        /// <summary>
        /// Reads every file and hands its packets to the workers; the empty dispatch at the end
        /// completes their queues.
        /// </summary>
        public void ReadAllFiles()
        {
            try
            {
                foreach (CaptureFile file in owner.GetFiles())
                {
                    foreach (CaptureRecord record in file.ReadAllFrames())
                    {
                        owner.DispatchPacket(record, parseDns);
                    }
                }
            }
            finally
            {
                owner.Dispatch(new PacketRecord[0]);
            }
        }
    }

    private sealed class DispatchContext
    {
        public int maxCount;
        public System.Collections.Generic.ICollection<ConnectionInfo> filters;
        public System.Collections.Generic.List<IIndexSource> processors;
        public bool identifyProtocols;
        public System.Collections.Generic.IDictionary<string, int> protocolPorts;
        public System.TimeSpan tcpTimeout;
        public System.TimeSpan otherTimeout;
        public EndpointDomainTracker domainTracker;
        public FlowDispatcher owner;
        public bool anonymize;
    }

    private sealed partial class WorkerContext
    {
        public BlockingCollection<PacketRecord> queue;
        public DispatchContext context;

        /// <summary>
        /// Builds the flows, and the hosts when they are asked for, from this worker's packets. Lost
        /// and expired flows are handed on at once, the others when the queue is done.
        /// </summary>
        public void ProcessQueue()
        {
            FlowPopularityTracker tracker = new FlowPopularityTracker(context.maxCount, context.filters, context.processors, context.identifyProtocols, context.protocolPorts, context.tcpTimeout, context.otherTimeout, context.domainTracker);
            tracker.AddFlowLostHandler(context.owner.EnqueueFlow);
            Dictionary<IPAddress, HostStatistics> hosts = new Dictionary<IPAddress, HostStatistics>();
            if (context.owner.reconstructors != null)
            {
                lock (context.owner.reconstructors)
                {
                    context.owner.reconstructors.Add(() => new List<HostStatistics>(hosts.Values));
                }
            }
            foreach (PacketRecord packet in queue.GetConsumingEnumerable())
            {
                tracker.TryGetFlow(packet.FiveTuple, packet.GetCaptureRecord().GetHeader().GetTimestamp(), out ConversationFlow flow);
                flow.ProcessPacket(packet);
                if (context.owner.reconstructors != null)
                {
                    foreach (IPAddress address in new[] { packet.SourceEndPoint.Address, packet.DestinationEndPoint.Address }.Distinct())
                    {
                        if (!hosts.ContainsKey(address))
                        {
                            hosts.Add(address, new HostStatistics(address));
                        }
                        hosts[address].RecordPacket(packet, flow);
                    }
                }
            }
            foreach (ConversationFlow flow in tracker.GetAllFlows())
            {
                context.owner.EnqueueFlow(flow);
            }
        }
    }
}
