// Replaces part of the outside library PacketParser that the program was built against: a small
// working replacement written from the program's calls (saving one direction of a TCP flow).
using System;
using System.Collections.Generic;
using System.Net;
using PacketParser.Packets;

namespace PacketParser
{
    public class NetworkHost
    {
        public NetworkHost(IPAddress ipAddress)
        {
            IPAddress = ipAddress;
        }

        public IPAddress IPAddress { get; }
    }

    /// <summary>Finds application protocols by port; saving a session's data does not use it.</summary>
    public class PortProtocolFinderFactory
    {
    }

    /// <summary>
    /// A TCP session between a client and a server host. Saving data needs neither the protocol
    /// finder nor the time formatter, so they are not kept.
    /// </summary>
    public class NetworkTcpSession
    {
        /// <summary>A session seen from its SYN packet, which the client sends to the server.</summary>
        public NetworkTcpSession(TcpPacket synPacket, NetworkHost clientHost, NetworkHost serverHost, PortProtocolFinderFactory protocolFinderFactory, Func<DateTime, string> timeFormatter)
            : this(clientHost, serverHost, synPacket, protocolFinderFactory, timeFormatter)
        {
        }

        /// <summary>A session picked up from a packet that the client host sends to the server host.</summary>
        public NetworkTcpSession(NetworkHost sourceHost, NetworkHost destinationHost, TcpPacket tcpPacket, PortProtocolFinderFactory protocolFinderFactory, Func<DateTime, string> timeFormatter)
        {
            ServerHost = destinationHost;
            ServerTcpPort = tcpPacket.DestinationPort;
        }

        public NetworkHost ServerHost { get; }
        public ushort ServerTcpPort { get; }

        /// <summary>
        /// The data of one direction of the session. Segments are put in sequence order; the bytes
        /// that follow on without a gap from what was handed out so far are ready to read.
        /// Retransmitted bytes are dropped. The direction and session are not needed for that.
        /// </summary>
        public class TcpDataStream
        {
            // Segments waiting, keyed by their offset from the initial sequence number.
            private readonly SortedList<long, byte[]> segments = new SortedList<long, byte[]>();
            private readonly uint initialSequenceNumber;
            private long nextOffset;

            public TcpDataStream(uint initialSequenceNumber, bool streamIsClientToServer, NetworkTcpSession session)
            {
                this.initialSequenceNumber = initialSequenceNumber;
            }

            /// <summary>Adds a segment's payload; the flags do not change where the data goes.</summary>
            public void AddTcpData(uint sequenceNumber, byte[] data, TcpPacket.Flags flags)
            {
                // Offsets wrap with the 32-bit sequence numbers; the distance to the next expected
                // byte decides whether a segment is old, due or early.
                long offset = nextOffset + (int)(sequenceNumber - (uint)(initialSequenceNumber + nextOffset));
                if (offset < nextOffset)
                {
                    int skip = (int)(nextOffset - offset);
                    if (skip >= data.Length) return;
                    byte[] rest = new byte[data.Length - skip];
                    Array.Copy(data, skip, rest, 0, rest.Length);
                    data = rest;
                    offset = nextOffset;
                }
                if (data.Length == 0) return;
                if (!segments.TryGetValue(offset, out byte[] held) || held.Length < data.Length) segments[offset] = data;
            }

            /// <summary>Number of bytes that GetSegments would hand out now.</summary>
            public int CountBytesToRead()
            {
                int count = 0;
                long position = nextOffset;
                foreach (KeyValuePair<long, byte[]> segment in segments)
                {
                    if (segment.Key > position) break;
                    long end = segment.Key + segment.Value.Length;
                    if (end > position)
                    {
                        count += (int)(end - position);
                        position = end;
                    }
                }
                return count;
            }

            /// <summary>Hands out, in order and without overlap, the bytes that are ready, and forgets them.</summary>
            public IEnumerable<byte[]> GetSegments()
            {
                List<byte[]> ready = new List<byte[]>();
                while (segments.Count > 0 && segments.Keys[0] <= nextOffset)
                {
                    long start = segments.Keys[0];
                    byte[] data = segments.Values[0];
                    segments.RemoveAt(0);
                    int skip = (int)(nextOffset - start);
                    if (skip >= data.Length) continue;
                    if (skip > 0)
                    {
                        byte[] rest = new byte[data.Length - skip];
                        Array.Copy(data, skip, rest, 0, rest.Length);
                        data = rest;
                    }
                    ready.Add(data);
                    nextOffset += data.Length;
                }
                return ready;
            }
        }
    }
}
