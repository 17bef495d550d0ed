/*
 * Keeps conversation flows in size-limited popularity tables indexed by IP protocol number and
 * flow state, looks flows up, drops expired ones and announces lost flows. TryGetFlow searches the
 * protocol's state tables and evicts any expired match; on a miss it builds a new ConversationFlow
 * subscribed to MoveFlow. That new flow enters a table only when MoveFlow handles a state change,
 * moving it from the old state's table to the new one. Table evictions and expired lookups both
 * reach OnFlowExpired, which calls the handlers registered through AddFlowLostHandler.
 */
using System;
using PacketParser;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using PacketParser.Packets;
using FlowUtils;
using static FlowUtils.AbstractFlow;
using static PacketParser.Packets.IPv4Packet;

public sealed partial class FlowPopularityTracker
{
	public delegate void StateChangeHandler(ConversationFlow flow, FlowState previousState);

	public delegate void FlowLostHandler(ConversationFlow flow);

	public readonly TimeSpan TcpTimeout;

	public readonly TimeSpan OtherTimeout;

	private FlowLostHandler flowLostHandler;

	/// <summary>
	/// The first index is the protocol number (0–255) and the second is the FlowState value. Cells
	/// stay null except state 0 for each RFC1700Protocols member and states 1 and 2 for protocol 6.
	/// </summary>
	private IPopularityList<FiveTuple, ConversationFlow>[,] flowTables;

	private ICollection<ConnectionInfo> setFilter;

	private List<IIndexSource> protocolIdentifiers;

	private StateChangeHandler stateHandler;

	private bool identifyProtocols;

	private IDictionary<string, int> protocolPorts;

	private EndpointDomainTracker domainTracker;

	private static readonly TimeSpan defaultTimeout = TimeSpan.FromMinutes(2.0);

	private static readonly TimeSpan longTimeout = TimeSpan.FromMinutes(120.0);

	/// <summary>
	/// Flows in the CLOSING state expire this long after their end time, whatever the TCP timeout
	/// is.
	/// </summary>
	private static readonly TimeSpan closingTimeout = TimeSpan.FromSeconds(10.0);

	public FlowPopularityTracker(int maxFlows, ICollection<ConnectionInfo> setFilter, List<IIndexSource> protocolIdentifiers, bool identifyProtocols, IDictionary<string, int> protocolPorts, TimeSpan tcpTimeout, TimeSpan otherTimeout, EndpointDomainTracker domainTracker)
	{
		if (maxFlows < 1000)
		{
			throw new Exception("Flow table size too small (min value = " + 1000 + ")");
		}
		this.setFilter = setFilter;
		this.protocolIdentifiers = protocolIdentifiers;
		this.identifyProtocols = identifyProtocols;
		TcpTimeout = tcpTimeout;
		OtherTimeout = otherTimeout;
		this.domainTracker = domainTracker;
		// There is one column per FlowState member; GetTable indexes by the state's byte value, so
		// member values must stay below this count.
		int length = Enum.GetValues(typeof(FlowState)).Length;
		flowTables = new IPopularityList<FiveTuple, ConversationFlow>[256, length];
		this.protocolPorts = protocolPorts;
		// The expansion check delegate is built once and cached in a static field, so every table
		// of every tracker shares it.
		PopularityList<FiveTuple, ConversationFlow>.ListCanExpand expander = CallbackCache.expandCheck ?? (CallbackCache.expandCheck = new PopularityList<FiveTuple, ConversationFlow>.ListCanExpand(CallbackCache.Shared.CanExpand));
		PopularityList<FiveTuple, ConversationFlow>.PopularityLostEventHandler lostHandler = OnFlowExpired;
		foreach (RFC1700Protocols item in Enum.GetValues(typeof(RFC1700Protocols)).Cast<RFC1700Protocols>())
		{
			flowTables[(int)item, 0] = new PopularityList<FiveTuple, ConversationFlow>(1000, maxFlows, expander, IsExpiredPair);
			flowTables[(int)item, 0].PopularityLost += lostHandler;
		}
		// Only protocol 6 (TCP) gets tables for states 1 and 2, each capped at half of maxFlows.
		// Flows of other protocols in those states have no table.
		flowTables[6, 1] = new PopularityList<FiveTuple, ConversationFlow>(500, maxFlows / 2, expander, IsExpiredPair);
		flowTables[6, 2] = new PopularityList<FiveTuple, ConversationFlow>(500, maxFlows / 2, expander, IsExpiredPair);
		flowTables[6, 1].PopularityLost += lostHandler;
		flowTables[6, 2].PopularityLost += lostHandler;
		stateHandler = MoveFlow;
	}

	public void AddFlowLostHandler(FlowLostHandler handler)
	{
		FlowLostHandler oldHandler;
		FlowLostHandler current = flowLostHandler;
		// Retries the compare-exchange until no other thread has swapped the delegate between the
		// read and the write, so concurrent adds or removes are not lost.
		do
		{
			oldHandler = current;
			FlowLostHandler newValue = (FlowLostHandler)global::System.Delegate.Combine(oldHandler, handler);
			current = global::System.Threading.Interlocked.CompareExchange(ref flowLostHandler, newValue, oldHandler);
		}
		while ((object)current != oldHandler);
	}

	public void RemoveFlowLostHandler(FlowLostHandler handler)
	{
		FlowLostHandler oldHandler;
		FlowLostHandler current = flowLostHandler;
		do
		{
			oldHandler = current;
			FlowLostHandler newValue = (FlowLostHandler)global::System.Delegate.Remove(oldHandler, handler);
			current = global::System.Threading.Interlocked.CompareExchange(ref flowLostHandler, newValue, oldHandler);
		}
		while ((object)current != oldHandler);
	}

	public IEnumerable<ConversationFlow> GetAllFlows()
	{
		// Walks every cell of the 2-D array in row-major order and skips null cells.
		foreach (IPopularityList<FiveTuple, ConversationFlow> table in flowTables)
		{
			if (table != null)
			{
				foreach (ConversationFlow flow in table.Values)
				{
					yield return flow;
				}
			}
		}
	}

	public int CountFlows(RFC1700Protocols protocol, FlowState state)
	{
		// Returns 0 when no table exists for the protocol and state pair.
		return GetTable(protocol, state)?.Count ?? 0;
	}

	private IPopularityList<FiveTuple, ConversationFlow> GetTable(RFC1700Protocols protocol, FlowState state)
	{
		return flowTables[(int)protocol, (byte)state];
	}

	private IEnumerable<IPopularityList<FiveTuple, ConversationFlow>> GetTablesFor(RFC1700Protocols protocol)
	{
		// Only states 0 to 2 are searched, so a flow held under a higher state value would not be
		// found here.
		for (int i = 0; i < 3; i++)
		{
			yield return flowTables[(int)protocol, i];
		}
		yield break;
	}

	private void OnFlowExpired(FiveTuple fiveTuple, ConversationFlow flow)
	{
		flow.GetStartTime();
		// Copies the delegate to a local so a concurrent removal cannot null it between the check
		// and the call.
		FlowLostHandler handler = flowLostHandler;
		if (handler != null)
		{
			handler(flow);
		}
	}

	internal static bool IsExpired(IFlowListener flow, DateTime now, TimeSpan tcpTimeout, TimeSpan otherTimeout)
	{
		if (flow.FiveTuple.Protocol == RFC1700Protocols.TCP)
		{
			// A timeout of zero or TimeSpan.MaxValue turns expiry off; adding MaxValue to a
			// DateTime would also throw.
			if (tcpTimeout == TimeSpan.Zero || tcpTimeout == TimeSpan.MaxValue)
			{
				return false;
			}
			DateTime dateTime = flow.GetEndTime();
			DateTime dateTime2;
			if (flow.State == FlowState.CLOSING)
			{
				dateTime2 = dateTime.Add(closingTimeout);
			}
			else
			{
				dateTime2 = dateTime.Add(tcpTimeout);
			}
			// For example, an end time of 10:00:00 with a 2-minute timeout is expired from
			// 10:02:00 onward, because a time equal to the deadline counts as expired.
			if (now < dateTime2)
			{
				return false;
			}
			return true;
		}
		if (otherTimeout == TimeSpan.Zero || otherTimeout == TimeSpan.MaxValue)
		{
			return false;
		}
		DateTime dateTime3 = flow.GetEndTime();
		DateTime dateTime4 = dateTime3.Add(otherTimeout);
		if (now < dateTime4)
		{
			return false;
		}
		return true;
	}

	public bool TryGetFlow(FiveTuple fiveTuple, DateTime now, out ConversationFlow flow)
	{
		flow = null;
		if (fiveTuple == null)
		{
			return false;
		}
		foreach (IPopularityList<FiveTuple, ConversationFlow> item in GetTablesFor(fiveTuple.Protocol))
		{
			if (item == null || !item.ContainsKey(fiveTuple))
			{
				continue;
			}
			ConversationFlow candidate = item[fiveTuple];
			// An expired match is removed and reported to lost-flow handlers here, and the search
			// then goes on to the remaining state tables.
			if (IsExpired(candidate, now, TcpTimeout, OtherTimeout))
			{
				item.Remove(candidate.FiveTuple, false);
				OnFlowExpired(candidate.FiveTuple, candidate);
				continue;
			}
			flow = candidate;
			break;
		}
		// A miss always yields a fresh flow, so the method returns true for every non-null tuple.
		if (flow == null)
		{
			flow = new ConversationFlow(fiveTuple, setFilter, protocolIdentifiers, identifyProtocols, protocolPorts, domainTracker, false);
			flow.Subscribe(stateHandler);
		}
		if (flow != null)
		{
			return true;
		}
		return false;
	}

	private void MoveFlow(ConversationFlow flow, FlowState previousState)
	{
		// Missing tables are skipped, so a flow whose new state has no table for its protocol is
		// held by no table until it moves again.
		IPopularityList<FiveTuple, ConversationFlow> popularityList = GetTable(flow.FiveTuple.Protocol, previousState);
		if (popularityList != null)
		{
			popularityList.Remove(flow.FiveTuple, false);
		}
		IPopularityList<FiveTuple, ConversationFlow> popularityList2 = GetTable(flow.FiveTuple.Protocol, flow.State);
		if (popularityList2 != null)
		{
			popularityList2.Add(flow.FiveTuple, flow);
		}
		if (flow.State == FlowState.CLOSING)
		{
			flow.GetFrameSink().GetPayloadState();
		}
	}

	private bool IsExpiredPair(ConversationFlow first, ConversationFlow second)
	{
		// Judges the first flow against the second flow's start time, so the first counts as
		// expired if it went quiet for longer than the timeout before the second began.
		return IsExpired(first, second.GetStartTime(), TcpTimeout, OtherTimeout);
	}

	[Serializable]
	private sealed partial class CallbackCache
	{
		public static PopularityList<FiveTuple, ConversationFlow>.ListCanExpand expandCheck;

		public static readonly CallbackCache Shared = new CallbackCache();

		public CallbackCache()
			: base()
		{
		}

		/// <summary>
		/// A full flow table may grow towards its limit while the machine's memory is less than 80%
		/// used; otherwise it drops its least recently used flow.
		/// </summary>
		public bool CanExpand(PopularityList<FiveTuple, ConversationFlow> list)
		{
			return MemoryUsageMonitor.Instance().GetUsagePercent() < 80.0;
		}
	}
}
