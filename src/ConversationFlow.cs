/*
 * Collects the packets of one conversation and the statistics built from them. ProcessPacket first
 * updates the base state, then records the packet's VLAN id, then files the capture header under
 * its capture file's PacketRangeTracker, and only for TCP, UDP and SCTP passes the frame on to
 * frameSink and the optional AckBuffer. Start time, end time and frame count are folded over those
 * trackers and fall back on the base class's RTT timestamps when there are none. Handlers added
 * through Subscribe are called on every state change. MergeFlow and Refresh change the shared
 * tracker list and the sink after the fact.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;

public sealed partial class ConversationFlow : FlowUtils.AbstractFlow, IFlow, IFlowListener
{
	/// <summary>
	/// Holds one tracker per capture file, so a conversation that spans several files is still
	/// counted once per file. GetFrameCount, GetStartTime and GetEndTime fold over these values.
	/// </summary>
	private SortedList<CaptureFile, PacketRangeTracker> packetRanges;

	private IFrameSink frameSink;

	private bool inspectPayload;

	private IDictionary<string, int> protocolPorts;

	/// <summary>
	/// Null unless the constructor got countPackets true; ProcessPacket checks for null before it
	/// registers anything.
	/// </summary>
	private ConversationFlow.AckBuffer ackBuffer;

	private EndpointDomainTracker domainTracker;

	/// <summary>
	/// Holds the checksum of the last transport packet passed to the sink, so that a packet
	/// straight after it with the same nonzero checksum is skipped.
	/// </summary>
	private ushort lastChecksum;

	private FlowPopularityTracker.StateChangeHandler stateChanged;

	/// <summary>
	/// Holds the VLAN id of the latest packet that carried one (see ProcessPacket).
	/// </summary>
	private ushort? port;

	public ConversationFlow(FlowUtils.FiveTuple fiveTuple, ICollection<ConnectionInfo> setFilter, List<IIndexSource> protocolIdentifiers, bool identifyProtocols, IDictionary<string, int> protocolPorts, EndpointDomainTracker domainTracker, bool countPackets = false)
		: base(fiveTuple)
	{
		inspectPayload = identifyProtocols;
		packetRanges = new SortedList<CaptureFile, PacketRangeTracker>();
		this.domainTracker = domainTracker;
		frameSink = CachedSource.GetInstance(protocolIdentifiers, setFilter);
		this.protocolPorts = protocolPorts;
		if (countPackets)
		{
			// Has 4096 one-second slots, so packets up to about 68 minutes after the flow's start
			// can be counted.
			ackBuffer = new ConversationFlow.AckBuffer(this, 4096);
		}
		else
		{
			ackBuffer = null;
		}
	}

	/// <summary>
	/// Adds the handler without a lock. The new list is built from a snapshot and published only if
	/// the field still holds that snapshot; otherwise CompareExchange returns the newer list and
	/// the loop retries on it, so concurrent calls lose no handler.
	/// </summary>
	public void Subscribe(FlowPopularityTracker.StateChangeHandler handler)
	{
		FlowPopularityTracker.StateChangeHandler current = stateChanged;
		FlowPopularityTracker.StateChangeHandler previous;
		do
		{
			previous = current;
			FlowPopularityTracker.StateChangeHandler combined = (FlowPopularityTracker.StateChangeHandler)Delegate.Combine(previous, handler);
			current = Interlocked.CompareExchange(ref stateChanged, combined, previous);
		}
		while ((object)current != previous);
	}

	/// <summary>
	/// Uses the same retry loop as Subscribe. Delegate.Remove leaves the list as it is when the
	/// handler is absent, and it yields null once the last handler is removed.
	/// </summary>
	public void Unsubscribe(FlowPopularityTracker.StateChangeHandler handler)
	{
		FlowPopularityTracker.StateChangeHandler current = stateChanged;
		FlowPopularityTracker.StateChangeHandler previous;
		do
		{
			previous = current;
			FlowPopularityTracker.StateChangeHandler remaining = (FlowPopularityTracker.StateChangeHandler)Delegate.Remove(previous, handler);
			current = Interlocked.CompareExchange(ref stateChanged, remaining, previous);
		}
		while ((object)current != previous);
	}

	public ConversationFlow GetFlow()
	{
		return this;
	}

	public ushort? GetPort()
	{
		return port;
	}

	private void SetPort(ushort? value)
	{
		port = value;
	}

	public SortedList<CaptureFile, PacketRangeTracker> GetFileRanges()
	{
		return packetRanges;
	}

	/// <summary>
	/// Sums the counts over all capture files; the result is 0 while nothing is recorded.
	/// </summary>
	public override long GetFrameCount()
	{
		long num = 0L;
		foreach (PacketRangeTracker item in packetRanges.Values)
		{
			num += item.GetCount();
		}
		return num;
	}

	/// <summary>
	/// Takes the earliest timestamp over all trackers. With no trackers the result stays MaxValue,
	/// and the RTT initiating timestamp is returned instead if it is set.
	/// </summary>
	public override DateTime GetStartTime()
	{
		DateTime dateTime = DateTime.MaxValue;
		foreach (PacketRangeTracker item in packetRanges.Values)
		{
			if (item.GetEarliest().GetTimestamp() < dateTime)
			{
				dateTime = item.GetEarliest().GetTimestamp();
			}
		}
		if (dateTime == DateTime.MaxValue && rttInitiatingPacketTimestamp > DateTime.MinValue)
		{
			return rttInitiatingPacketTimestamp;
		}
		return dateTime;
	}

	/// <summary>
	/// Mirrors GetStartTime. With no trackers it falls back to the final, then the return, then the
	/// initiating RTT timestamp, and it yields MinValue if none is set.
	/// </summary>
	public override DateTime GetEndTime()
	{
		DateTime dateTime = DateTime.MinValue;
		foreach (PacketRangeTracker item in packetRanges.Values)
		{
			if (item.GetLatest().GetTimestamp() > dateTime)
			{
				dateTime = item.GetLatest().GetTimestamp();
			}
		}
		if (dateTime == DateTime.MinValue)
		{
			if (rttFinalPacketTimestamp > DateTime.MinValue)
			{
				return rttFinalPacketTimestamp;
			}
			if (rttReturnPacketTimestamp > DateTime.MinValue)
			{
				return rttReturnPacketTimestamp;
			}
			if (rttInitiatingPacketTimestamp > DateTime.MinValue)
			{
				return rttInitiatingPacketTimestamp;
			}
		}
		return dateTime;
	}

	public IFrameSink GetFrameSink()
	{
		return frameSink;
	}

	internal ConversationFlow.AckBuffer GetAckBuffer()
	{
		return ackBuffer;
	}

	public void ProcessPacket(PacketRecord packet)
	{
		UpdateFromPacket(packet);
		// Stores the packet's VLAN id only when it differs from the stored one. For example,
		// stored null and packet 7 stores 7, and a later packet without a VLAN id keeps 7.
		ushort? nullable = packet.GetVlanId();
		if (nullable.HasValue)
		{
			nullable = packet.GetVlanId();
			int? num;
			int? num2;
			if (!nullable.HasValue)
			{
				nullable = null;
				num = nullable;
			}
			else
			{
				num = (int)nullable.GetValueOrDefault();
			}
			num2 = num;
			nullable = GetPort();
			int? num3;
			int? num4;
			if (!nullable.HasValue)
			{
				nullable = null;
				num3 = nullable;
			}
			else
			{
				num3 = (int)nullable.GetValueOrDefault();
			}
			num4 = num3;
			if (!(num2.GetValueOrDefault() == num4.GetValueOrDefault() && num2.HasValue == num4.HasValue))
			{
				SetPort(packet.GetVlanId());
			}
		}
		// Creates the tracker for a capture file on that file's first packet; every packet's
		// header is then added to it.
		if (!packetRanges.ContainsKey(packet.GetCaptureRecord().GetHeader().GetSource().File))
		{
			packetRanges.Add(packet.GetCaptureRecord().GetHeader().GetSource().File, new PacketRangeTracker(packet.GetCaptureRecord().GetHeader().GetSource().File));
		}
		packetRanges[packet.GetCaptureRecord().GetHeader().GetSource().File].Add(packet.GetCaptureRecord().GetHeader());
		// Other protocols only count in the ranges; they never reach the sink or the AckBuffer.
		if (packet.GetIpPacket().Protocol == PacketParser.Packets.IPv4Packet.RFC1700Protocols.TCP || packet.GetIpPacket().Protocol == PacketParser.Packets.IPv4Packet.RFC1700Protocols.UDP || packet.GetIpPacket().Protocol == PacketParser.Packets.IPv4Packet.RFC1700Protocols.SCTP)
		{
			// Replaces the sink at most once per Refresh, because the new classifier is no longer
			// a CachedSource. The classifier takes over the cached sink's index sources and known
			// profiles.
			if (inspectPayload && frameSink is CachedSource && packet.ByteCount > 0)
			{
				frameSink = new FlowClassifier(this, 20, frameSink.GetIndexSources(), frameSink.GetKnownProfiles());
			}
			// Passes the packet on if it has no transport layer, if its checksum is 0, or if its
			// checksum differs from the last one passed. For example, two packets in a row with
			// checksum 0x1A2B pass only the first; zero checksums always pass.
			if ((object)packet.GetTransportPacket() == null || packet.GetTransportPacket().Checksum == 0 || packet.GetTransportPacket().Checksum != lastChecksum)
			{
				if ((object)packet.GetTransportPacket() != null)
				{
					lastChecksum = packet.GetTransportPacket().Checksum;
				}
				frameSink.AddFrame(packet);
				if (ackBuffer != null)
				{
					// Runs after the range update above, so the slot that Register derives from
					// the flow's span already includes this packet's timestamp.
					ackBuffer.Register(packet.GetTransportPacket());
				}
			}
		}
	}

	protected override void OnStateChanged(FlowUtils.AbstractFlow.FlowState previousState)
	{
		// Passes the previous state, so that listeners see the transition and not only the new
		// state.
		if (stateChanged != null)
		{
			stateChanged(this, previousState);
		}
	}

	public override string ToString()
	{
		IPEndPoint initiatingEndPoint = InitiatingEndPoint;
		// Uses as the peer whichever tuple endpoint is not the initiator.
		IPEndPoint iPEndPoint = ((!FiveTuple.EndPointBig.Equals(initiatingEndPoint)) ? FiveTuple.EndPointBig : FiveTuple.EndPointSmall);
		List<string> list = new List<string> { initiatingEndPoint.ToString(), StringTable.aun(-1748541890), iPEndPoint.ToString(), FiveTuple.Protocol.ToString() };
		Tuple<string, double> tuple = frameSink.GetBestMatch();
		// Adds the best match label only when the sink has one and GetPercentageRemaining of its
		// score against 9.9 is positive.
		if (tuple != null && tuple.Item1 != null && GeneralUtils.GetPercentageRemaining(tuple.Item2, 9.9) > 0.0)
		{
			list.Add(tuple.Item1);
		}
		return string.Join(StringTable.aun(-1748540279), list);
	}

	public void MergeFlow(ConversationFlow other)
	{
		// Locks the other flow while its trackers and byte counts are read. A file this flow lacks
		// gets the other flow's tracker object itself; a file both have is merged into this flow's
		// tracker.
		lock (other)
		{
			foreach (CaptureFile item in other.packetRanges.Keys)
			{
				if (!packetRanges.ContainsKey(item))
				{
					packetRanges.Add(item, other.packetRanges[item]);
				}
				else
				{
					packetRanges[item].Merge(other.packetRanges[item]);
				}
			}
			ApplicationLayerDataBytesClient += other.ApplicationLayerDataBytesClient;
			ApplicationLayerDataBytesServer += other.ApplicationLayerDataBytesServer;
		}
	}

	public void Merge(IFlowListener listener)
	{
		// Merges nothing when the listener has no flow.
		if (listener.GetFlow() != null)
		{
			MergeFlow(listener.GetFlow());
		}
	}

	public override void Refresh()
	{
		frameSink.GetPayloadState();
		// Rebuilds the sink as a fresh CachedSource from the current payload state. This lets
		// ProcessPacket build a new classifier on the next packet with payload.
		frameSink = new CachedSource(frameSink.GetPayloadState());
	}

	internal sealed partial class AckBuffer
	{
		private ConversationFlow owner;

		/// <summary>
		/// Holds one count per interval; the index is the number of whole intervals since the
		/// flow's start.
		/// </summary>
		private ushort[] values;

		private TimeSpan interval;

		/// <summary>
		/// Acts as the cap that keeps the ushort counts from wrapping.
		/// </summary>
		internal readonly int MaxValue = 65535;

		internal AckBuffer(ConversationFlow owner, int length)
		{
			this.owner = owner;
			values = new ushort[length];
			interval = new TimeSpan(0, 0, 1);
		}

		/// <summary>
		/// Counts the packet in its interval since the flow's start; counts stop at MaxValue and
		/// packets past the last interval are not counted.
		/// </summary>
		internal void Register(PacketParser.Packets.ITransportLayerPacket packet)
		{
			// Derives the slot from the flow's span at call time; the packet argument is not read.
			// For example, a span of 2.5 s is 25,000,000 ticks, which divided by 10,000,000 gives
			// slot 2.
			long num = (owner.GetEndTime() - owner.GetStartTime()).Ticks / interval.Ticks;
			if (num < values.Length && values[num] < MaxValue)
			{
				values[num]++;
			}
		}

		/// <summary>
		/// Folds the counted intervals into the given number of columns.
		/// </summary>
		internal int[] GetHistogram(int columns, out int max)
		{
			int[] array = new int[columns];
			// Covers only the intervals up to the current span, plus one for the partial interval,
			// and at most the buffer length. For example, with 25 intervals and 10 columns,
			// i*10/25 puts intervals 0 to 2 in column 0 and intervals 3 and 4 in column 1.
			long num = Math.Min(values.Length, (owner.GetEndTime() - owner.GetStartTime()).Ticks / interval.Ticks + 1);
			for (long i = 0L; i < num; i++)
			{
				array[i * columns / num] += values[i];
			}
			// Sets max to 0 for zero columns, because Enumerable.Max throws on an empty array.
			max = array.Length > 0 ? System.Linq.Enumerable.Max(array) : 0;
			return array;
		}
	}
}
