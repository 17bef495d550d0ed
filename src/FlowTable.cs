/*
 * Sorts observed flows into round-trip trackers keyed by service endpoint, deciding which side of
 * each flow is the server. AddFlow first learns server endpoints from two-way flows, then files
 * the flow into Paired when a tracker exists or a rule identifies the server, or else parks it in
 * Remainder. Remainder is created with capacity 10000, and trackers reported by its PopularityLost
 * event go back through Pairing, which applies looser rules; TakeFlows drains Remainder the same
 * way and returns Paired's values. AddFlow, Pairing and TakeFlows share all of this state.
 */
using System;
using System.Collections.Generic;
using System.Net;
using PacketParser;
using PacketParser.Packets;
using FlowUtils;

internal sealed class FlowTable
{
    /// <summary>
    /// Undecided trackers, keyed by GetServiceKey(false).
    /// </summary>
    PopularityList<EndPointKey, FlowRoundTripTracker> Remainder;
    /// <summary>
    /// Endpoints that responded in two two-way flows; a flow whose key endpoint is one of them is
    /// filed under that key.
    /// </summary>
    PopularityList<EndPoint, EndPoint> Signatures;
    /// <summary>
    /// An endpoint lands here on its first two-way flow as responder and moves to Signatures on its
    /// next, so one sighting is not enough.
    /// </summary>
    PopularityList<EndPoint, EndPoint> RemainderTCPEndPointTrack;
    /// <summary>
    /// Decided trackers; the dictionary has no size bound.
    /// </summary>
    Dictionary<EndPointKey, FlowRoundTripTracker> Paired;
    private HashSet<ushort> PortList;

    bool IncludeAll;

    /// <summary>
    /// A supplied port set is used itself, not copied, so the ports below are added to the caller's
    /// set too.
    /// </summary>
    public FlowTable(bool includeAll, HashSet<ushort> ports = null)
    {
        IncludeAll = includeAll;
        Remainder = new PopularityList<EndPointKey, FlowRoundTripTracker>(10000);
        Remainder.PopularityLost += new PopularityList<EndPointKey, FlowRoundTripTracker>.PopularityLostEventHandler(Pairing);
        Paired = new Dictionary<EndPointKey, FlowRoundTripTracker>();
        Signatures = new PopularityList<EndPoint, EndPoint>(10000);
        RemainderTCPEndPointTrack = new PopularityList<EndPoint, EndPoint>(10000);

        if (ports== null)
        {
            PortList = new HashSet<ushort>();
        }
        else
        {
            PortList = ports;
        }

        // http://www.iana.org/assignments/service-names-port-numbers/service-names-port-numbers.xhtml
        PortList.Add(21);
        PortList.Add(21); // ftp-data
        PortList.Add(22);
        PortList.Add(23);
        PortList.Add(25);
        PortList.Add(53); // dns
        PortList.Add(67);
        PortList.Add(69);
        PortList.Add(80);
        PortList.Add(88);
        PortList.Add(110);
        PortList.Add(123);
        PortList.Add(137);
        PortList.Add(138);
        PortList.Add(139);
        PortList.Add(220);
        PortList.Add(389);
        PortList.Add(443);
        PortList.Add(445);
        PortList.Add(465);
        PortList.Add(502);
        PortList.Add(514);
        PortList.Add(547);
        PortList.Add(993);
        PortList.Add(995);
        PortList.Add(5353);
    }

    internal void AddFlow(IFlowListener substreams)
    {
        // Only flows with data in both directions teach signatures; the responder is whichever
        // five-tuple end did not initiate.
        if (substreams.ApplicationLayerDataBytesServer > 0 &&
            substreams.ApplicationLayerDataBytesClient > 0)
        {
            EndPoint signature;
            if (substreams.InitiatingEndPoint.Equals(substreams.FiveTuple.EndPointBig))
            {
                signature = substreams.FiveTuple.EndPointSmall;
            }
            else
            {
                signature = substreams.FiveTuple.EndPointBig;
            }

            if (RemainderTCPEndPointTrack.ContainsKey(signature))
            {
                Signatures.Add(signature, signature);
                RemainderTCPEndPointTrack.Remove(signature, false);
            }
            else
            {
                RemainderTCPEndPointTrack.Add(signature, signature);
            }
        }

        // Without IncludeAll, flows with no application data are ignored after the signature step.
        if (IncludeAll || substreams.ApplicationLayerDataBytes > 0)
        {
            EndPointKey ft = substreams.GetServiceKey(false);
            EndPointKey ftr = substreams.GetServiceKey(true);

            // An existing tracker under either key takes the flow; a tracker parked in Remainder
            // is found only under the forward key, and it is promoted to Paired before the flow is
            // added.
            if (Paired.ContainsKey(ft))
            {
                Paired[ft].AddFlow(substreams);
                return;
            }
            else if (Paired.ContainsKey(ftr))
            {
                Paired[ftr].AddFlow(substreams);
                return;
            }
            else if (Remainder.ContainsKey(ft))
            {
                Paired.Add(ft, Remainder[ft]);
                Remainder.Remove(ft, false);
                Paired[ft].AddFlow(substreams);
                return;
            }

            // A new tracker is decided by a non-TCP flow or a TCP flow with SYN set, each with
            // server data, by a known server endpoint on either key, or by a listed port on the
            // forward key; anything else waits in Remainder.
            if (substreams.FiveTuple.Protocol != IPv4Packet.RFC1700Protocols.TransmissionControlProtocol &&
                substreams.ApplicationLayerDataBytesServer > 0)
            {
                Paired.Add(ft, new FlowRoundTripTracker(substreams, ft));
            }
            // the tcp handshake was seen
            else if (substreams.Flags.Synchronize &&
                     substreams.ApplicationLayerDataBytesServer > 0)
            {
                Paired.Add(ft, new FlowRoundTripTracker(substreams, ft));
            }
            // the endpoint was the server for some other flow
            else if (Signatures.ContainsKey(ft.GetEndPoint()))
            {
                Paired.Add(ft, new FlowRoundTripTracker(substreams, ft));
            }
            else if (Signatures.ContainsKey(ftr.GetEndPoint()))
            {
                Paired.Add(ftr, new FlowRoundTripTracker(substreams, ftr));
            }
            // port rule matches the destination
            else if (PortList.Contains((ushort)ft.GetEndPoint().Port))
            {
                Paired.Add(ft, new FlowRoundTripTracker(substreams, ft));
            }
            else
            {
                Remainder.Add(ft, new FlowRoundTripTracker(substreams, ft));
            }
        }
    }

    private void Pairing(EndPointKey key, FlowRoundTripTracker value)
    {
        Pairing(value);
    }

    /// <summary>
    /// Places each flow of a tracker by the rules of AddFlow plus looser fallbacks: a listed port
    /// on the reverse key when no SYN was seen and data exists, UDP or SCTP with server data, or a
    /// confirmed initiator. A flow meeting none is placed nowhere, and the count of placed flows is
    /// returned.
    /// </summary>
    private int Pairing(FlowRoundTripTracker ds)
    {
        int pairings = 0;
        foreach (IFlowListener conv in ds.GetFlows())
        {
            EndPointKey ft = conv.GetServiceKey(false);
            EndPointKey ftr = conv.GetServiceKey(true);

            // Once one flow of the tracker creates an entry, later flows with the same key join it
            // through this check.
            if (Paired.ContainsKey(ft))
            {
                Paired[ft].AddFlow(conv);
                pairings++;
            }
            else if (Paired.ContainsKey(ftr))
            {
                Paired[ftr].AddFlow(conv);
                pairings++;
            }
            else if (Signatures.ContainsKey(ft.GetEndPoint()))
            {
                Paired.Add(ft, new FlowRoundTripTracker(conv, ft));
                pairings++;
            }
            else if (Signatures.ContainsKey(ftr.GetEndPoint()))
            {
                Paired.Add(ftr, new FlowRoundTripTracker(conv, ftr));
                pairings++;
            }
            // port rule matches the destination
            else if (PortList.Contains((ushort)ft.GetEndPoint().Port))
            {
                Paired.Add(ft, new FlowRoundTripTracker(conv, ft));
                pairings++;
            }
            else if (PortList.Contains((ushort)ftr.GetEndPoint().Port) &&
                conv.Flags.Synchronize == false &&
                conv.ApplicationLayerDataBytes > 0)
            {
                // ftp-data can go both ways
                Paired.Add(ftr, new FlowRoundTripTracker(conv, ftr));
                pairings++;
            }
            // set with empty port list, or port not in set, or client port may be server
            else
            {
                // udp and sctp are handled on a connectionless basis
                if (conv.FiveTuple.Protocol == IPv4Packet.RFC1700Protocols.UserDatagramProtocol ||
                    conv.FiveTuple.Protocol == IPv4Packet.RFC1700Protocols.StreamControlTransmissionProtocol)
                {
                    if (conv.ApplicationLayerDataBytesServer > 0)
                    {
                       Paired.Add(ft, new FlowRoundTripTracker(conv, ft));
                        pairings++;
                        continue;
                    }
                }

                // the TCP handshake was seen
                if (conv.InitiatingEndPointConfirmed)
                {
                    Paired.Add(ft, new FlowRoundTripTracker(conv, ft));
                    pairings++;

                    continue;
                }
            }
        }
        return pairings;
    }

    internal ICollection<FlowRoundTripTracker> TakeFlows()
    {
        // Pairing only changes Paired, so Remainder can be enumerated while it runs; whatever
        // Pairing cannot place is dropped with the old list.
        foreach (FlowRoundTripTracker substream in Remainder.GetValueEnumerator())
        {
            Pairing(substream);
        }

        // A new list is built rather than cleared, with the same eviction handler.
        Remainder = new PopularityList<EndPointKey, FlowRoundTripTracker>(10000);
        Remainder.PopularityLost += new PopularityList<EndPointKey, FlowRoundTripTracker>.PopularityLostEventHandler(Pairing);

        // Returns the live dictionary view, so later AddFlow calls change what the caller
        // sees.
        return Paired.Values;
    }
}
