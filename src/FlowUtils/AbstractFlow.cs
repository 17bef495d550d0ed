/*
 * Tracks one transport conversation identified by a five-tuple. It counts payload bytes for each
 * side, takes the first packet's source as the initiator, measures an initial round-trip time and
 * keeps a small connection state. Subclasses pass every packet through UpdateFromPacket, which
 * updates all of these in one go. ChangeState reports transitions back through OnStateChanged. The
 * initiator is kept in a serializable wrapper, while the IPEndPoint views are excluded from XML.
 */
using PacketParser.Packets;
using System;
using System.Net;
using System.Xml.Serialization;

namespace FlowUtils
{
    [Serializable]
    public abstract partial class AbstractFlow : IFlow
    {
        /// <summary>
        /// Sources of the latest bare SYN and SYN+ACK packets, compared later to confirm which side
        /// opened the connection.
        /// </summary>
        private IPEndPoint synEndPoint = null;
        private IPEndPoint synAckEndPoint = null;

        /// <summary>
        /// DateTime.MinValue means not yet seen: initiating is an initiator packet sent before any
        /// reply, return is the first reply and final is the next initiator packet after that
        /// reply.
        /// </summary>
        protected DateTime rttInitiatingPacketTimestamp = DateTime.MinValue;
        protected DateTime rttReturnPacketTimestamp = DateTime.MinValue;
        protected DateTime rttFinalPacketTimestamp = DateTime.MinValue;

        public AbstractFlow(FiveTuple fiveTuple) : this()
        {
            FiveTuple = fiveTuple;
        }
    
        /// <summary>
        /// Leaves the initiating endpoint empty so that the first packet given to UpdateFromPacket
        /// becomes the initiator; State is set to NONE explicitly because default(FlowState) is
        /// ESTABLISHED.
        /// </summary>
        protected AbstractFlow()
        {
            State = FlowState.NONE;
            ApplicationLayerDataBytesClient = 0;
            ApplicationLayerDataBytesServer = 0;
            SerializableInitiatingEndPoint = new SerializableIpEndPoint();
            InitiatingEndPointConfirmed = false;
        }

        public abstract DateTime GetStartTime();

        public abstract DateTime GetEndTime();

        public abstract long GetFrameCount();

        public abstract void Refresh();

        public long GetTotalBytes() => ApplicationLayerDataBytes;

        protected abstract void OnStateChanged(FlowState previousState);
        
        public FlowState State { get; set; }
        
        public long ApplicationLayerDataBytes => ApplicationLayerDataBytesClient + ApplicationLayerDataBytesServer;

        public long ApplicationLayerDataBytesClient { get; set; }

        public long ApplicationLayerDataBytesServer { get; set; }

        /// <summary>
        /// Prefers the initiating-to-final span and falls back to initiating-to-return, so a SYN at
        /// 0 ms, SYN+ACK at 40 ms and ACK at 45 ms give 45 ms, or 40 ms if no ACK arrived; zero if
        /// nothing was measured.
        /// </summary>
        public TimeSpan InitialRoundTripTime
        {
            get
            {
                if (rttInitiatingPacketTimestamp > DateTime.MinValue)
                {
                    if (rttFinalPacketTimestamp > DateTime.MinValue)
                    {
                        return rttFinalPacketTimestamp.Subtract(rttInitiatingPacketTimestamp);
                    }
                    if (rttReturnPacketTimestamp > DateTime.MinValue)
                    {
                        return rttReturnPacketTimestamp.Subtract(rttInitiatingPacketTimestamp);
                    }
                }
                return TimeSpan.Zero;
            }
        }

        /// <summary>
        /// Ranges from -1 to 1, positive when the initiator sends more: 300 client bytes and 100
        /// server bytes give (300-100)/400 = 0.5; no payload yields 0, avoiding division by zero.
        /// </summary>
        public double ProducerConsumerRatio
        {
            get
            {
                if (ApplicationLayerDataBytes == 0)
                {
                    return 0;
                }
                return (((double)ApplicationLayerDataBytesClient) - ApplicationLayerDataBytesServer) / ApplicationLayerDataBytes;
            }
        }

        public TimeSpan Duration => GetEndTime().Subtract(GetStartTime());

        public FiveTuple FiveTuple { get; set; }

        public byte FlagsRaw { get; set; }

        public TcpPacket.Flags Flags => new TcpPacket.Flags(FlagsRaw);

        public SerializableIpEndPoint SerializableInitiatingEndPoint { get; set; }

        [XmlIgnore]
        public IPEndPoint InitiatingEndPoint => SerializableInitiatingEndPoint.IpEndPoint;

        /// <summary>
        /// Returns whichever five-tuple endpoint is not the initiator; if the initiator matches
        /// neither, EndPointBig is returned.
        /// </summary>
        [XmlIgnore]
        public IPEndPoint ProbableServerEndPoint
        {
            get {
                if (FiveTuple.EndPointBig.Equals(SerializableInitiatingEndPoint.IpEndPoint))
                {
                    return FiveTuple.EndPointSmall;
                }
                else
                {
                    return FiveTuple.EndPointBig;
                }
            }
        }

        public bool InitiatingEndPointConfirmed { get; set; }

        /// <summary>
        /// Throws for a packet from another five-tuple; otherwise transport flags accumulate by OR,
        /// so Flags reports every flag ever seen on the flow.
        /// </summary>
        protected void UpdateFromPacket(IEndPointSource packet)
        {
            if (!packet.GetFiveTuple().Equals(FiveTuple))
            {
                throw new Exception(Properties.Resources.xAbstractFlow_AddFramePayload_Error + packet.GetFiveTuple()?.ToString() + Properties.Resources.xAbstractFlow_AddFramePayload_Error2 + FiveTuple?.ToString());
            }
            if (InitiatingEndPoint == null)
            {
                SerializableInitiatingEndPoint.IpEndPoint = packet.GetSourceEndPoint();
            }
            if (packet.GetTransportPacket() != null)
            {
                FlagsRaw |= packet.GetTransportPacket().FlagsRaw;
                if (packet.GetTransportPacket().Protocol == IPv4Packet.RFC1700Protocols.TCP)
                {
                    // Exact equality, so a SYN carrying any other flag bit is neither recorded nor
                    // able to confirm the initiator.
                    if (packet.GetTransportPacket().FlagsRaw == 0x2) //0x2 = SYN
                    {
                        synEndPoint = packet.GetSourceEndPoint();
                    } else if (packet.GetTransportPacket().FlagsRaw == 0x12) //0x12 = SYN+ACK
                    {
                        synAckEndPoint = packet.GetSourceEndPoint();
                        // Confirmed only when the initiator sent the SYN and the opposite side
                        // sent the SYN+ACK.
                        if (InitiatingEndPoint != null && InitiatingEndPoint.Equals(synEndPoint) && !InitiatingEndPoint.Equals(synAckEndPoint) && synEndPoint != null)
                        {
                            InitiatingEndPointConfirmed = true;
                        }
                    }
                }
            }
            if (InitiatingEndPoint.Equals(packet.GetSourceEndPoint()))
            {
                ApplicationLayerDataBytesClient += packet.GetPayloadLength();
                // Until a reply arrives, each initiator packet moves the initiating timestamp
                // forward, so a retransmitted SYN restarts the measurement.
                if (rttReturnPacketTimestamp == DateTime.MinValue || rttInitiatingPacketTimestamp == DateTime.MinValue)
                {
                    rttInitiatingPacketTimestamp = packet.GetTimestamp();
                }
                else if (FiveTuple.Protocol == IPv4Packet.RFC1700Protocols.TCP && rttFinalPacketTimestamp == DateTime.MinValue)
                {
                    // A third packet more than 10 seconds after the initiating one leaves final
                    // unset, so the RTT falls back to the reply time.
                    if (packet.GetTimestamp().Subtract(rttInitiatingPacketTimestamp).TotalSeconds < 10)
                    {
                        rttFinalPacketTimestamp = packet.GetTimestamp();
                    }
                }
            }
            else
            {
                ApplicationLayerDataBytesServer += packet.GetPayloadLength();
                if (rttReturnPacketTimestamp == DateTime.MinValue)
                {
                    rttReturnPacketTimestamp = packet.GetTimestamp();
                }
            }
            // TCP: empty packets from NONE give SYNCHRONIZING, any payload gives ESTABLISHED (even
            // after CLOSING), and an empty FIN or RST gives CLOSING; other empty packets leave the
            // state unchanged.
            if (FiveTuple.Protocol == IPv4Packet.RFC1700Protocols.TCP)
            {
                if (State == FlowState.NONE && packet.GetPayloadLength() == 0)
                {
                    ChangeState(FlowState.SYNCHRONIZING);
                }
                else if (packet.GetPayloadLength() > 0)
                {
                    ChangeState(FlowState.ESTABLISHED);
                }
                else if (packet.GetPayloadLength() == 0)
                {
                    // The cast relies on a TCP five-tuple carrying a TcpPacket transport object.
                    var tp = (TcpPacket)packet.GetTransportPacket();
                    if (tp.FlagBits.Fin || tp.FlagBits.Reset)
                    {
                        ChangeState(FlowState.CLOSING);
                    }
                }
            }
            else
            {
                // Non-TCP flows count as established from their first packet.
                ChangeState(FlowState.ESTABLISHED);
            }
        }
        /// <summary>
        /// Skips the callback when the state is unchanged and passes the old state, so subclasses
        /// see each real transition once.
        /// </summary>
        protected void ChangeState(FlowState value)
        {
            if (State != value)
            {
                var previous = State;
                State = value;
                OnStateChanged(previous);
            }
        }
        /// <summary>
        /// Key is the server endpoint plus the client address and protocol; reverse flips the roles
        /// through XOR. If the initiator is EndPointBig, the key is (EndPointSmall,
        /// EndPointBig.Address).
        /// </summary>
        public EndPointKey GetServiceKey(bool reverse = false)
        {
            if (InitiatingEndPoint.Equals(FiveTuple.EndPointBig) ^ reverse)
            {
                return new EndPointKey(FiveTuple.EndPointSmall, FiveTuple.EndPointBig.Address, FiveTuple.Protocol);
            }
            return new EndPointKey(FiveTuple.EndPointBig, FiveTuple.EndPointSmall.Address, FiveTuple.Protocol);
        }
      
        /// <summary>
        /// Formats as "initiator - other endpoint (protocol)", choosing the other endpoint the same
        /// way as ProbableServerEndPoint.
        /// </summary>
        public override string ToString()
        {
            var sourceIpEndpoint = InitiatingEndPoint;
            IPEndPoint destinationIpEndpoint;
            if (FiveTuple.EndPointBig.Equals(sourceIpEndpoint))
            {
                destinationIpEndpoint = FiveTuple.EndPointSmall;
            }
            else
            {
                destinationIpEndpoint = FiveTuple.EndPointBig;
            }

            var p = FiveTuple.Protocol;
            var sp = p.ToString();
            return sourceIpEndpoint.ToString() + " - " + destinationIpEndpoint.ToString() + " (" + sp + ")";
        }

        public enum FlowState : byte
        {
            ESTABLISHED, SYNCHRONIZING, CLOSING, NONE
        }
    }
}
