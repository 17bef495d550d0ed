using System;
using System.Collections.Generic;
using System.Net;
using FlowUtils;
using PacketParser.Packets;

/// <summary>
/// Read-only view of one flow: addressing, byte counts split by side, timing and TCP flag state.
/// </summary>
public interface IFlow
{
    FiveTuple FiveTuple { get; }

    long ApplicationLayerDataBytes { get; }

    long ApplicationLayerDataBytesClient { get; }

    long ApplicationLayerDataBytesServer { get; }

    TimeSpan InitialRoundTripTime { get; }

    double ProducerConsumerRatio { get; }

    byte FlagsRaw { get; }

    TcpPacket.Flags Flags { get; }

    TimeSpan Duration { get; }

    IPEndPoint InitiatingEndPoint { get; }
    /// <summary>
    /// Which endpoint opened the flow; InitiatingEndPointConfirmed says whether that guess is
    /// settled.
    /// </summary>
    AbstractFlow.FlowState State { get; }

    bool InitiatingEndPointConfirmed { get; set; }

    long GetTotalBytes();

    DateTime GetStartTime();

    DateTime GetEndTime();

    long GetFrameCount();

    /// <summary>
    /// Finishes the flow's payload inspection; the protocol guess is kept.
    /// </summary>
    void Refresh();

    /// <summary>
    /// The reverse flag selects which side's view the returned key is computed for.
    /// </summary>
    EndPointKey GetServiceKey(bool reverse);
}

/// <summary>
/// A flow that can also pass its state changes on to handlers and merge in another flow of the
/// same five-tuple.
/// </summary>
public interface IFlowListener : IFlow
{
    void Subscribe(FlowPopularityTracker.StateChangeHandler handler);

    void Unsubscribe(FlowPopularityTracker.StateChangeHandler handler);

    void Merge(IFlowListener listener);

    ConversationFlow GetFlow();

    IFrameSink GetFrameSink();

    SortedList<CaptureFile, PacketRangeTracker> GetFileRanges();
}

public interface IEndPointSource
{
    IPEndPoint GetSourceEndPoint();

    FiveTuple GetFiveTuple();

    ITransportLayerPacket GetTransportPacket();

    int GetPayloadLength();

    DateTime GetTimestamp();
}
