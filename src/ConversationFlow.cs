using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;

public sealed partial class ConversationFlow : FlowUtils.AbstractFlow, IFlow, IFlowListener
{
	private SortedList<CaptureFile, PacketRangeTracker> packetRanges;

	private IFrameSink frameSink;

	private bool inspectPayload;

	private IDictionary<string, int> labelCounts;

	private ConversationFlow.AckBuffer ackBuffer;

	private EndpointDomainTracker domainTracker;

	private ushort lastChecksum;

	private FlowPopularityTracker.StateChangeHandler stateChanged;

	private ushort? port;

	public ConversationFlow(FlowUtils.FiveTuple @as, ICollection<ConnectionInfo> by, List<IIndexSource> @do, bool @if, IDictionary<string, int> @in, EndpointDomainTracker ip, bool @is = false)
		: base(@as)
	{
		inspectPayload = @if;
		packetRanges = new SortedList<CaptureFile, PacketRangeTracker>();
		domainTracker = ip;
		frameSink = CachedSource.GetInstance(@do, by);
		labelCounts = @in;
		if (@is)
		{
			ackBuffer = new ConversationFlow.AckBuffer(this, 4096);
		}
		else
		{
			ackBuffer = null;
		}
	}

	public void Subscribe(FlowPopularityTracker.StateChangeHandler @as)
	{
		FlowPopularityTracker.StateChangeHandler by = stateChanged;
		FlowPopularityTracker.StateChangeHandler @do;
		do
		{
			@do = by;
			FlowPopularityTracker.StateChangeHandler @if = (FlowPopularityTracker.StateChangeHandler)Delegate.Combine(@do, @as);
			by = Interlocked.CompareExchange(ref stateChanged, @if, @do);
		}
		while ((object)by != @do);
	}

	public void Unsubscribe(FlowPopularityTracker.StateChangeHandler @as)
	{
		FlowPopularityTracker.StateChangeHandler by = stateChanged;
		FlowPopularityTracker.StateChangeHandler @do;
		do
		{
			@do = by;
			FlowPopularityTracker.StateChangeHandler @if = (FlowPopularityTracker.StateChangeHandler)Delegate.Remove(@do, @as);
			by = Interlocked.CompareExchange(ref stateChanged, @if, @do);
		}
		while ((object)by != @do);
	}

	public ConversationFlow GetFlow()
	{
		return this;
	}

	public ushort? GetPort()
	{
		return port;
	}

	private void SetPort(ushort? @as)
	{
		port = @as;
	}

	public SortedList<CaptureFile, PacketRangeTracker> GetFileRanges()
	{
		return packetRanges;
	}

	public override long GetFrameCount()
	{
		long num = 0L;
		foreach (PacketRangeTracker item in packetRanges.Values)
		{
			num += item.GetCount();
		}
		return num;
	}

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

	public void ProcessPacket(PacketRecord @as)
	{
		UpdateFromPacket(@as);
		ushort? nullable = @as.GetVlanId();
		if (nullable.HasValue)
		{
			nullable = @as.GetVlanId();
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
				SetPort(@as.GetVlanId());
			}
		}
		if (!packetRanges.ContainsKey(@as.GetCaptureRecord().GetHeader().GetSource().File))
		{
			packetRanges.Add(@as.GetCaptureRecord().GetHeader().GetSource().File, new PacketRangeTracker(@as.GetCaptureRecord().GetHeader().GetSource().File));
		}
		packetRanges[@as.GetCaptureRecord().GetHeader().GetSource().File].Add(@as.GetCaptureRecord().GetHeader());
		if (@as.GetIpPacket().Protocol == PacketParser.Packets.IPv4Packet.RFC1700Protocols.TCP || @as.GetIpPacket().Protocol == PacketParser.Packets.IPv4Packet.RFC1700Protocols.UDP || @as.GetIpPacket().Protocol == PacketParser.Packets.IPv4Packet.RFC1700Protocols.SCTP)
		{
			if (inspectPayload && frameSink is CachedSource && @as.ByteCount > 0)
			{
				frameSink = new FlowClassifier(this, 20, frameSink.GetIndexSources(), frameSink.GetKnownProfiles());
			}
			if ((object)@as.GetTransportPacket() == null || @as.GetTransportPacket().Checksum == 0 || @as.GetTransportPacket().Checksum != lastChecksum)
			{
				if ((object)@as.GetTransportPacket() != null)
				{
					lastChecksum = @as.GetTransportPacket().Checksum;
				}
				frameSink.AddFrame(@as);
				if (ackBuffer != null)
				{
					ackBuffer.Register(@as.GetTransportPacket());
				}
			}
		}
	}

	protected override void OnStateChanged(FlowUtils.AbstractFlow.FlowState @as)
	{
		if (stateChanged != null)
		{
			stateChanged(this, @as);
		}
	}

	public override string ToString()
	{
		IPEndPoint initiatingEndPoint = InitiatingEndPoint;
		IPEndPoint iPEndPoint = ((!FiveTuple.EndPointBig.Equals(initiatingEndPoint)) ? FiveTuple.EndPointBig : FiveTuple.EndPointSmall);
		List<string> list = new List<string> { initiatingEndPoint.ToString(), StringTable.aun(-1748541890), iPEndPoint.ToString(), FiveTuple.Protocol.ToString() };
		Tuple<string, double> tuple = frameSink.GetBestMatch();
		if (tuple != null && tuple.Item1 != null && GeneralUtils.GetPercentageRemaining(tuple.Item2, 9.9) > 0.0)
		{
			list.Add(tuple.Item1);
		}
		return string.Join(StringTable.aun(-1748540279), list);
	}

	public void MergeFlow(ConversationFlow @as)
	{
		lock (@as)
		{
			foreach (CaptureFile item in @as.packetRanges.Keys)
			{
				if (!packetRanges.ContainsKey(item))
				{
					packetRanges.Add(item, @as.packetRanges[item]);
				}
				else
				{
					packetRanges[item].Merge(@as.packetRanges[item]);
				}
			}
			ApplicationLayerDataBytesClient += @as.ApplicationLayerDataBytesClient;
			ApplicationLayerDataBytesServer += @as.ApplicationLayerDataBytesServer;
		}
	}

	public void Subscribe(IFlowListener @as)
	{
		if (@as.GetFlow() != null)
		{
			MergeFlow(@as.GetFlow());
		}
	}

	public override void Refresh()
	{
		frameSink.GetPayloadState();
		frameSink = new CachedSource(frameSink.GetPayloadState());
	}

	internal sealed partial class AckBuffer
	{
		private ConversationFlow owner;

		private ushort[] values;

		private TimeSpan interval;

		internal readonly int MaxValue = 65535;

		internal AckBuffer(ConversationFlow @as, int by)
		{
			owner = @as;
			values = new ushort[by];
			interval = new TimeSpan(0, 0, 1);
		}

		/// <summary>
		/// Counts the packet in its interval since the flow's start; counts stop at MaxValue and
		/// packets past the last interval are not counted.
		/// </summary>
		internal void Register(PacketParser.Packets.ITransportLayerPacket @as)
		{
			long num = (owner.GetEndTime() - owner.GetStartTime()).Ticks / interval.Ticks;
			if (num < values.Length && values[num] < MaxValue)
			{
				values[num]++;
			}
		}

		/// <summary>
		/// Folds the counted intervals into the given number of columns.
		/// </summary>
		internal int[] GetHistogram(int by, out int @do)
		{
			int[] array = new int[by];
			long num = Math.Min(values.Length, (owner.GetEndTime() - owner.GetStartTime()).Ticks / interval.Ticks + 1);
			for (long i = 0L; i < num; i++)
			{
				array[i * by / num] += values[i];
			}
			@do = array.Length > 0 ? System.Linq.Enumerable.Max(array) : 0;
			return array;
		}
	}
}
