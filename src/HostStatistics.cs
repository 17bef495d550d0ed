/*
 * Accumulates traffic facts for one IP address: first and last sighting, bytes sent and received,
 * and the flows the host took part in. It also keeps a histogram of outgoing hop limits, the
 * window sizes from its SYN packets, and the ports it served over TCP and UDP. RecordPacket takes
 * each packet together with its flow and calls RecordFlow for packets with payload. MergeFrom
 * folds another record for the same address into this one. Collections stay null until first
 * needed, so readers and the Format methods treat null as empty.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Text;
using PacketParser.Packets;

public sealed partial class HostStatistics : IEquatable<HostStatistics>, IEqualityComparer<HostStatistics>, IComparable<HostStatistics>
{
    private readonly IPAddress address;
    private readonly string addressText;
    /// <summary>
    /// A HashSet, so each flow is held once and counted once in GetFrameCount.
    /// </summary>
    private HashSet<IFlowListener> flows;
    private long bytesOut;
    private long bytesIn;
    private DateTime firstSeen;
    private DateTime lastSeen;
    /// <summary>
    /// Indexed by hop limit value with 256 slots, allocated on the first outgoing payload packet or
    /// on a merge.
    /// </summary>
    private long[] hopLimitCounts;
    /// <summary>
    /// Maps each window size seen in this host's SYN packets to the number of times it was seen.
    /// </summary>
    private Dictionary<ushort, int> windowSizeCounts;
    /// <summary>
    /// Source ports of SYN-ACK packets this host sent in flows it did not initiate.
    /// </summary>
    private HashSet<ushort> tcpSourcePorts;
    /// <summary>
    /// A port seen again as a UDP client port is moved into the server set by RecordPacket and by
    /// MergeFrom.
    /// </summary>
    private HashSet<ushort> udpServerPorts;
    private HashSet<ushort> udpClientPorts;
    private string hostLabel;
    private IpRangeRegistry.IpRangeEntry serviceInfo;
    private HashSet<string> applicationTags;
    private double dnsErrorShare;

    public HostStatistics(IPAddress ipAddress)
    {
        address = ipAddress;
        addressText = ipAddress.ToString();
        // Starting at opposite extremes makes the first timestamp compared replace both.
        firstSeen = DateTime.MaxValue;
        lastSeen = DateTime.MinValue;
        hopLimitCounts = null;
        windowSizeCounts = null;
        tcpSourcePorts = null;
        udpServerPorts = null;
        udpClientPorts = null;
        flows = null;
        applicationTags = null;
        hostLabel = StringTable.aun(-1748539778);
    }

    public IPAddress GetAddress()
    {
        return address;
    }

    public string GetAddressText()
    {
        return addressText;
    }

    /// <summary>
    /// Empty for a host seen only in packets without payload, which record no flow.
    /// </summary>
    public HashSet<IFlowListener> GetFlows()
    {
        // When no flow exists a new set is returned, so adding to that result does not change this
        // record.
        return flows ?? new HashSet<IFlowListener>();
    }

    public long GetBytesOut()
    {
        return bytesOut;
    }

    public long GetBytesIn()
    {
        return bytesIn;
    }

    public DateTime GetFirstSeen()
    {
        return firstSeen;
    }

    public DateTime GetLastSeen()
    {
        return lastSeen;
    }

    public double GetDnsErrorShare()
    {
        return dnsErrorShare;
    }

    public void SetDnsErrorShare(double value)
    {
        dnsErrorShare = value;
    }

    public string GetLabel()
    {
        return hostLabel;
    }

    public IpRangeRegistry.IpRangeEntry GetServiceInfo()
    {
        return serviceInfo;
    }

    public HashSet<string> GetApplicationTags()
    {
        // Allocated on first read, so the set returned is the stored one, and additions to it
        // persist.
        applicationTags ??= new HashSet<string>();

        return applicationTags;
    }

    public void SetApplicationTags(HashSet<string> tags)
    {
        applicationTags = tags;
    }

    public string GetApplicationTagSummary()
    {
        return GetApplicationTags().Count > 0 ? StringTable.aun(-1748539778) : string.Empty;
    }

    public string GetApplicationTagLabel()
    {
        return GetApplicationTags().Count > 0 ? StringTable.aun(-1748539778) : string.Empty;
    }

    public string GetSubnetNotation()
    {
        // Uses the registry entry's subnet when one is set; otherwise it masks the host address
        // itself.
        return serviceInfo != null ? serviceInfo.Subnet.FormatNotation() : IpNetworkHelper.MaskAddress(address, -1);
    }

    public IEnumerable<ushort> EnumerateTcpSourcePorts()
    {
        // Lazy: the port set is read on the first MoveNext, not when this method is called.
        return new TcpSourcePortEnumerator(-2)
        {
            owner = this
        };
    }

    public IEnumerable<ushort> EnumerateUdpServerPorts()
    {
        return new UdpServerPortEnumerator(-2)
        {
            owner = this
        };
    }

    public long GetFrameCount()
    {
        var num = 0L;
        // Sums frame counts over the distinct flows and gives 0 when none were recorded.
        foreach (var item in flows ?? Enumerable.Empty<IFlowListener>())
        {
            num += item.GetFrameCount();
        }
        return num;
    }

    public string GetAnnotation()
    {
        return StringTable.aun(-1748539778);
    }

    public void MergeFrom(HostStatistics other)
    {
        // Records for different addresses are refused, and the exception text carries both address
        // texts.
        if (!addressText.Equals(other.addressText))
        {
            throw new Exception(StringTable.aun(-1748543938) + addressText +
                                StringTable.aun(-1748543972) + other.addressText);
        }
        if (firstSeen > other.firstSeen)
        {
            firstSeen = other.firstSeen;
        }
        if (lastSeen < other.lastSeen)
        {
            lastSeen = other.lastSeen;
        }
        // After a merge, every flow, count and port collection on this record is allocated, even
        // if both sides had none.
        if (flows == null)
        {
            flows = new HashSet<IFlowListener>();
        }
        if (other.flows != null)
        {
            foreach (var item in other.flows)
            {
                flows.Add(item);
            }
        }
        bytesOut += other.bytesOut;
        bytesIn += other.bytesIn;
        if (hopLimitCounts == null)
        {
            hopLimitCounts = new long[256];
        }
        if (other.hopLimitCounts != null)
        {
            // An element-wise sum that reads the other array at the same indices, so that array is
            // taken to have 256 slots as allocated here.
            for (var i = 0;
                i < hopLimitCounts.Length;
                i++)
            {
                hopLimitCounts[i] += other.hopLimitCounts[i];
            }
        }
        if (windowSizeCounts == null)
        {
            windowSizeCounts = new Dictionary<ushort, int>();
        }
        if (other.windowSizeCounts != null)
        {
            // Counts for the same window size are added, and new sizes are copied over.
            foreach (var keyValuePair in other.windowSizeCounts)
            {
                if (windowSizeCounts.ContainsKey(keyValuePair.Key))
                {
                    windowSizeCounts[keyValuePair.Key] += keyValuePair.Value;
                }
                else
                {
                    windowSizeCounts.Add(keyValuePair.Key, keyValuePair.Value);
                }
            }
        }
        if (tcpSourcePorts == null)
        {
            tcpSourcePorts = new HashSet<ushort>();
        }
        if (other.tcpSourcePorts != null)
        {
            foreach (var item2 in other.tcpSourcePorts)
            {
                if (!tcpSourcePorts.Contains(item2))
                {
                    tcpSourcePorts.Add(item2);
                }
            }
        }
        if (udpClientPorts == null)
        {
            udpClientPorts = new HashSet<ushort>();
        }
        if (udpServerPorts == null)
        {
            udpServerPorts = new HashSet<ushort>();
        }
        if (other.udpClientPorts != null)
        {
            // A port that both records saw as a UDP client port is promoted to a server port and
            // leaves the client set. Other client ports are added unless already known as server
            // ports. E.g. with this client {5000} and server {53}, other client {5000, 6000, 53}
            // moves 5000 to server, adds 6000 as client and leaves 53 alone.
            foreach (var item3 in other.udpClientPorts)
            {
                if (udpClientPorts.Contains(item3))
                {
                    if (!udpServerPorts.Contains(item3))
                    {
                        udpServerPorts.Add(item3);
                    }
                    udpClientPorts.Remove(item3);
                }
                else if (!udpServerPorts.Contains(item3))
                {
                    udpClientPorts.Add(item3);
                }
            }
        }
        // If the other record has no server ports the merge is complete; otherwise they are
        // unioned in.
        if (other.udpServerPorts == null)
        {
            return;
        }
        foreach (var item4 in other.udpServerPorts)
        {
            if (!udpServerPorts.Contains(item4))
            {
                udpServerPorts.Add(item4);
            }
        }
    }

    public string FormatHopLimits()
    {
        // Null means no outgoing payload packet was recorded.
        if (hopLimitCounts == null)
        {
            return string.Empty;
        }
        var stringBuilder = new StringBuilder();
        // Lists in ascending order every hop limit with a non-zero count, each followed by the
        // separator; when the result is longer than two characters, its last two are cut off.
        for (var i = 0;
            i < hopLimitCounts.Length;
            i++)
        {
            if (hopLimitCounts[i] > 0L)
            {
                stringBuilder.Append(i + StringTable.aun(-1748537597));
            }
        }
        return stringBuilder.Length > 2 ? stringBuilder.ToString(0, stringBuilder.Length - 2) : stringBuilder.ToString();
    }

    public string FormatWindowSizes()
    {
        if (windowSizeCounts == null)
        {
            return string.Empty;
        }
        var stringBuilder = new StringBuilder();
        // Keys come out in the dictionary's enumeration order, not sorted, and their counts are
        // not shown.
        foreach (var item in windowSizeCounts.Keys)
        {
            stringBuilder.Append(item + StringTable.aun(-1748537597));
        }
        return stringBuilder.Length > 2 ? stringBuilder.ToString(0, stringBuilder.Length - 2) : stringBuilder.ToString();
    }

    /// <summary>
    /// Returns the most frequent window size and its share of all counted SYNs. On a tie the first
    /// key enumerated wins, because only a strictly greater count replaces it. E.g. {64240: 3,
    /// 65535: 1} gives 64240 with share 0.75; null or all-zero counts give 0 with share 0.
    /// </summary>
    private ushort GetDominantWindowSize(out double share)
    {
        var num = 0;
        var num2 = 0;
        ushort result = 0;
        if (windowSizeCounts == null)
        {
            share = 0.0;
            return 0;
        }
        foreach (var keyValuePair in windowSizeCounts)
        {
            num += keyValuePair.Value;
            if (keyValuePair.Value <= num2)
            {
                continue;
            }
            num2 = keyValuePair.Value;
            result = keyValuePair.Key;
        }
        if (num == 0)
        {
            share = 0.0;
            return 0;
        }
        share = (double) num2 / num;
        return result;
    }

    public string FormatPortList(IPv4Packet.RFC1700Protocols protocol, bool includeApplications)
    {
        HashSet<ushort> hashSet;
        // TCP reads the ports this host answered SYNs on and UDP reads the server port set; any
        // other protocol gives an empty string.
        if (protocol == IPv4Packet.RFC1700Protocols.Tcp)
        {
            hashSet = tcpSourcePorts;
        }
        else if (protocol == IPv4Packet.RFC1700Protocols.Udp)
        {
            hashSet = udpServerPorts;
        }
        else
        {
            return string.Empty;
        }
        if (hashSet == null || hashSet.Count == 0)
        {
            return string.Empty;
        }
        var stringBuilder = new StringBuilder();
        var dictionary = new Dictionary<ushort, string>();
        // Application names are assigned to each port by a majority vote over the flows that used
        // that port on this host.
        if (includeApplications)
        {
            var dictionary2 = new Dictionary<ushort, Dictionary<string, int>>();
            foreach (var item in flows ?? Enumerable.Empty<IFlowListener>())
            {
                ushort? num = null;
                // The big endpoint is checked first, so when both endpoints are this address with
                // listed ports, the big endpoint's port is used.
                if (item.FiveTuple.EndPointBig.Address.Equals(address) && hashSet.Contains((ushort) item.FiveTuple.EndPointBig.Port))
                {
                    num = (ushort) item.FiveTuple.EndPointBig.Port;
                }
                else if (item.FiveTuple.EndPointSmall.Address.Equals(address) && hashSet.Contains((ushort) item.FiveTuple.EndPointSmall.Port))
                {
                    num = (ushort) item.FiveTuple.EndPointSmall.Port;
                }
                if (!num.HasValue)
                {
                    continue;
                }
                var valueTuple = item.GetFrameSink().GetBestMatch();
                // Flows with no best match, or with a second value of 9.9 or more, do not vote.
                if (valueTuple == null || valueTuple.Item2 >= 9.9)
                {
                    continue;
                }
                var item2 = valueTuple.Item1;
                if (!dictionary2.ContainsKey(num.Value))
                {
                    dictionary2.Add(num.Value, new Dictionary<string, int>());
                }
                var dictionary3 = dictionary2[num.Value];
                if (!dictionary3.ContainsKey(item2))
                {
                    dictionary3.Add(item2, 1);
                }
                else
                {
                    dictionary3[item2]++;
                }
            }
            foreach (var keyValuePair in dictionary2)
            {
                var num2 = 0;
                var num3 = 0;
                string text = null;
                foreach (var keyValuePair2 in keyValuePair.Value)
                {
                    num3 += keyValuePair2.Value;
                    if (keyValuePair2.Value <= num2)
                    {
                        continue;
                    }
                    num2 = keyValuePair2.Value;
                    text = keyValuePair2.Key;
                }
                // A name is kept only with a strict majority, and the half uses integer division.
                // E.g. votes {A: 2, B: 1} give a total of 3, 3 / 2 = 1 and 2 > 1, so A is kept;
                // {A: 1, B: 1} gives 1 > 1, false, so no name.
                if (num2 > 0 && text != null && num2 > num3 / 2)
                {
                    dictionary.Add(keyValuePair.Key, text);
                }
            }
        }
        // Ports are listed in ascending order, each followed by the separator, and the result
        // drops its last two characters.
        var array = hashSet.ToArray();
        Array.Sort(array);
        foreach (var value2 in array)
        {
            stringBuilder.Append(value2);
            if (includeApplications && dictionary.ContainsKey(value2))
            {
                stringBuilder.Append(StringTable.aun(-1748543901) + dictionary[value2] + StringTable.aun(-1748537584));
            }
            stringBuilder.Append(StringTable.aun(-1748537597));
        }
        return stringBuilder.ToString(0, stringBuilder.Length - 2);
    }

    public void RecordPacket(PacketRecord packet, ConversationFlow flow)
    {
        // Only packets this host sends move firstSeen and lastSeen; received packets leave them
        // unchanged.
        if (packet.GetSourceEndPoint().Address.Equals(address))
        {
            if (packet.GetCaptureRecord().GetHeader().GetTimestamp() < firstSeen)
            {
                firstSeen = packet.GetCaptureRecord().GetHeader().GetTimestamp();
            }
            if (packet.GetCaptureRecord().GetHeader().GetTimestamp() > lastSeen)
            {
                lastSeen = packet.GetCaptureRecord().GetHeader().GetTimestamp();
            }
        }
        // UDP roles are decided on a flow's second frame, when this host sends it without being
        // the initiator.
        if (flow.FiveTuple.Protocol == IPv4Packet.RFC1700Protocols.Udp && flow.GetFrameCount() == 2L &&
            flow.InitiatingEndPoint != null && !flow.InitiatingEndPoint.Address.Equals(address) &&
            packet.GetSourceEndPoint().Address.Equals(address))
        {
            var num = (ushort) packet.GetSourceEndPoint().Port;
            // A port already seen as a client port that now answers is moved to the server set.
            if (udpClientPorts != null && udpClientPorts.Contains(num))
            {
                udpClientPorts.Remove(num);
                udpServerPorts ??= new HashSet<ushort>();
                udpServerPorts.Add(num);
            }
            else if (packet.GetSourceEndPoint().Port < packet.DestinationEndPoint.Port)
            {
                // Reached when the source port is below the destination port, which marks the
                // source as a server port; e.g. a reply from 53 to 51000.
                if (udpServerPorts == null)
                {
                    udpServerPorts = new HashSet<ushort>();
                }
                if (!udpServerPorts.Contains(num))
                {
                    udpServerPorts.Add(num);
                }
            }
            else if ((udpClientPorts == null || !udpClientPorts.Contains(num)) && (udpServerPorts == null || !udpServerPorts.Contains(num)))
            {
                // Otherwise the port is taken as a client port, unless it is already in either
                // set.
                udpClientPorts ??= new HashSet<ushort>();

                udpClientPorts.Add(num);
            }
        }
        // Packets without payload only feed the SYN statistics; they add no flow and no bytes.
        if (packet.ByteCount == 0)
        {
            if (flow.ApplicationLayerDataBytes == 0L &&
                flow.FiveTuple.Protocol == IPv4Packet.RFC1700Protocols.Tcp &&
                packet.GetSourceEndPoint().Address.Equals(address) &&
                packet.GetTransportPacket() is TcpPacket)
            {
                var tcpPacket = packet.GetTransportPacket() as TcpPacket;
                // Counts only SYNs this host sent before the flow carried any application data,
                // one count per packet under its window size.
                if (tcpPacket.FlagBits.Synchronize)
                {
                    if (windowSizeCounts == null)
                    {
                        windowSizeCounts = new Dictionary<ushort, int>();
                    }
                    if (windowSizeCounts.ContainsKey(tcpPacket.WindowSize))
                    {
                        windowSizeCounts[tcpPacket.WindowSize]++;
                    }
                    else
                    {
                        windowSizeCounts.Add(tcpPacket.WindowSize, 1);
                    }
                    // A SYN-ACK sent by the side that did not initiate the flow marks a port this
                    // host accepted a connection on, so its source port is recorded.
                    if (tcpPacket.FlagBits.Acknowledgement && flow.InitiatingEndPoint != null 
                                                           && !flow.InitiatingEndPoint.Address.Equals(address))
                    {
                        if (tcpSourcePorts == null)
                        {
                            tcpSourcePorts = new HashSet<ushort>();
                        }
                        if (!tcpSourcePorts.Contains(tcpPacket.SourcePort))
                        {
                            tcpSourcePorts.Add(tcpPacket.SourcePort);
                            return;
                        }
                    }
                }
            }
        }
        else
        {
            // Packets with payload register their flow first, then count bytes by direction.
            RecordFlow((IFlowListener) flow);
            if (packet.GetSourceEndPoint().Address.Equals(address))
            {
                bytesOut += packet.ByteCount;
                if (hopLimitCounts == null)
                {
                    hopLimitCounts = new long[256];
                }
                // The 256-slot array is indexed directly by the packet's hop limit.
                hopLimitCounts[packet.GetIpPacket().HopLimit]++;
                return;
            }
            // A packet from this host to itself adds only to bytesOut, because of the return
            // above.
            if (packet.DestinationEndPoint.Address.Equals(address))
            {
                bytesIn += packet.ByteCount;
            }
        }
    }

    /// <summary>
    /// Adds the flow once. For a CachedFlow it also widens the seen time range and adds the flow's
    /// application-layer byte totals from the host's side. As initiator its client bytes count as
    /// outgoing and its server bytes as incoming, otherwise the reverse. A CachedFlow must have
    /// InitiatingEndPoint set.
    /// </summary>
    internal void RecordFlow(IFlowListener flow)
    {
        if (flows == null)
        {
            flows = new HashSet<IFlowListener>();
        }
        if (!flows.Contains(flow))
        {
            flows.Add(flow);
        }
        if (!(flow is CachedFlow))
        {
            return;
        }
        if (((IFlow) flow).GetStartTime() < firstSeen)
        {
            firstSeen = ((IFlow) flow).GetStartTime();
        }
        if (flow.GetEndTime() > lastSeen)
        {
            lastSeen = flow.GetEndTime();
        }
        if (address.Equals(flow.InitiatingEndPoint.Address))
        {
            bytesIn += flow.ApplicationLayerDataBytesServer;
            bytesOut += flow.ApplicationLayerDataBytesClient;
            return;
        }
        bytesOut += flow.ApplicationLayerDataBytesServer;
        bytesIn += flow.ApplicationLayerDataBytesClient;
    }

    /// <summary>
    /// Two records are equal when their address texts match, the same test MergeFrom applies.
    /// </summary>
    public bool Equals(HostStatistics other)
    {
        return Equals(this, other);
    }

    public bool Equals(HostStatistics first, HostStatistics second)
    {
        return first.addressText.Equals(second.addressText);
    }

    public int GetHashCode(HostStatistics host)
    {
        return addressText.GetHashCode();
    }

    public int CompareTo(HostStatistics other)
    {
        return NetworkExtensions.CompareAddresses(address, other.address);
    }
}

public sealed partial class HostStatistics : IEquatable<HostStatistics>, IEqualityComparer<HostStatistics>, IComparable<HostStatistics>
{
	private sealed partial class TcpSourcePortEnumerator : IteratorBase<ushort>, IEnumerable<ushort>, IEnumerable, IEnumerator<ushort>, IDisposable, IEnumerator
	{
		internal HostStatistics owner;
		/// <summary>
		/// Walks the owner's live set, so changing that set during enumeration makes the HashSet
		/// enumerator throw.
		/// </summary>
		private HashSet<ushort>.Enumerator portEnumerator;

		private void DisposePortEnumerator()
		{
			state = -1;
			portEnumerator.Dispose();
		}

		void IDisposable.Dispose()
		{
			// States -3 and 1 mean the set enumerator is open; any other state has nothing to
			// release.
			if (state == -3 || state == 1)
			{
				DisposePortEnumerator();
			}
		}

		[DebuggerHidden]
		public TcpSourcePortEnumerator(
			int state)
		{
			this.state = state;
			this.initialThreadId = Environment.CurrentManagedThreadId;
		}

		bool IEnumerator.MoveNext()
		{
			bool handled = false;
			try
			{
				HostStatistics owner = this.owner;
				switch (this.state)
				{
					// On the first step a null port set ends the sequence at once; otherwise the
					// set's enumerator is opened and state -3 marks it as active.
					case 0:
						this.state = -1;
						if (owner.tcpSourcePorts == null)
						{
							handled = true;
							return false;
						}
						this.portEnumerator = owner.tcpSourcePorts.GetEnumerator();
						this.state = -3;
						break;

					// Resuming after a yielded port.
					case 1:
						this.state = -3;
						break;

					default:
						handled = true;
						return false;
				}
				if (this.portEnumerator.MoveNext())
				{
					this.current = this.portEnumerator.Current;
					this.state = 1;
					handled = true;
					return true;
				}
				// At the end the set enumerator is released and cleared, leaving state -1 so that
				// further calls return false.
				this.DisposePortEnumerator();
				this.portEnumerator = default(HashSet<ushort>.Enumerator);
				handled = true;
				return false;
			}
			finally
			{
				// handled stays false only if an exception escaped, and then the open enumerator
				// is released before the exception propagates.
				if (!handled)
				{
					((IDisposable)this).Dispose();
				}
			}
		}
	}

	private sealed partial class UdpServerPortEnumerator : IteratorBase<ushort>, IEnumerable<ushort>, IEnumerable, IEnumerator<ushort>, IDisposable, IEnumerator
	{
		internal HostStatistics owner;
		private HashSet<ushort>.Enumerator portEnumerator;

		private void DisposePortEnumerator()
		{
			state = -1;
			portEnumerator.Dispose();
		}

		void IDisposable.Dispose()
		{
			if (state == -3 || state == 1)
			{
				DisposePortEnumerator();
			}
		}

		[DebuggerHidden]
		public UdpServerPortEnumerator(
			int state)
		{
			this.state = state;
			this.initialThreadId = Environment.CurrentManagedThreadId;
		}

		/// <summary>
		/// Uses the same state scheme as TcpSourcePortEnumerator, over udpServerPorts.
		/// </summary>
		bool IEnumerator.MoveNext()
		{
			bool handled = false;
			try
			{
				HostStatistics owner = this.owner;
				switch (this.state)
				{
					case 0:
						this.state = -1;
						if (owner.udpServerPorts == null)
						{
							handled = true;
							return false;
						}
						this.portEnumerator = owner.udpServerPorts.GetEnumerator();
						this.state = -3;
						break;

					case 1:
						this.state = -3;
						break;

					default:
						handled = true;
						return false;
				}
				if (this.portEnumerator.MoveNext())
				{
					this.current = this.portEnumerator.Current;
					this.state = 1;
					handled = true;
					return true;
				}
				this.DisposePortEnumerator();
				this.portEnumerator = default(HashSet<ushort>.Enumerator);
				handled = true;
				return false;
			}
			finally
			{
				if (!handled)
				{
					((IDisposable)this).Dispose();
				}
			}
		}
	}
}
