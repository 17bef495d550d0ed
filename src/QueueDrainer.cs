using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Turns the merged packets of the opened files into flows and hosts on a FlowDispatcher's
/// workers: the packets are handed out by five-tuple, and the flows come back as the workers lose
/// them or finish.
/// </summary>
internal sealed class QueueDrainer : IFrameTransformer
{
    private readonly FlowDispatcher dispatcher;
    private volatile bool stopped;
    private volatile bool drained;
    private readonly Lazy<IEnumerable<HostStatistics>> hosts;

    internal QueueDrainer(int processingRoutines, int lruCapacity, int maxFifoPerConsumer, ICollection<ConnectionInfo> connections, List<IIndexSource> sources, bool identifyProtocols, IDictionary<string, int> protocolPorts, bool buildHosts, TimeSpan tcpTimeout, TimeSpan timeout, bool anonymize)
    {
        // Every flow is handed on, empty ones too; the caller decides which of them to list.
        dispatcher = new FlowDispatcher(new List<CaptureFile>(), processingRoutines, buildHosts, true, maxFifoPerConsumer);
        dispatcher.StartDispatchTasks(anonymize, tcpTimeout, timeout, identifyProtocols, connections, sources, protocolPorts, lruCapacity);
        hosts = new Lazy<IEnumerable<HostStatistics>>(dispatcher.GetMergedResults);
    }

    public IEnumerable<ConversationFlow> Transform(IEnumerable<PacketRecord> records)
    {
        dispatcher.Dispatch(records.TakeWhile(record => !stopped));
        foreach (ConversationFlow flow in dispatcher.Transform(null))
        {
            yield return flow;
        }
        drained = true;
    }

    /// <summary>
    /// Stops the reading. The hosts are merged once every flow has been drained; before that there
    /// are none. Merging adds the workers' counts into the first worker's hosts, so it is done once
    /// and every later call gets the same hosts.
    /// </summary>
    public IEnumerable<HostStatistics> GetMergedResults()
    {
        stopped = true;
        return drained ? hosts.Value : new HostStatistics[0];
    }

    public void Dispose()
    {
        dispatcher.Dispose();
    }
}
