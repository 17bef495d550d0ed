// Replaces the remote flow source that the program's AddressPickerForm connects to: a small working
// replacement written from the program's client code (IdleStreamGuard, AddressPickerForm,
// CachedFlow). It reads one capture file with the program's own reader and serves its flows on
// 127.0.0.1 only. Start: mono FlowPeer.exe <capture file> <port>
//
// Each message is a series of blocks, a length byte (1-255) and that many bytes, ended by a zero
// byte. On connecting, the client gets the capture's flows as a List<FlowUtils.BasicFlow> written
// by the XmlSerializer; after that it sends one FlowUtils.FiveTuple the same way per message and
// gets back that flow's packets as a classic pcap file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Xml.Serialization;
using FlowUtils;
using SharedUtils.Pcap;

namespace FlowPeer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            TcpListener listener = Start(args[0], int.Parse(args[1]));
            Console.WriteLine("Serving the flows of " + args[0] + " on " + listener.LocalEndpoint);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Reads the capture, then accepts connections on 127.0.0.1 in the background until the
        /// listener is stopped; port 0 takes a free port.
        /// </summary>
        public static TcpListener Start(string capturePath, int port)
        {
            List<PacketRecord> packets = new List<PacketRecord>();
            Dictionary<FiveTuple, BasicFlow> flows = new Dictionary<FiveTuple, BasicFlow>();
            using (PacketPipeline reader = new PacketPipeline(CaptureFile.OpenFile(capturePath, 0, null), null, false))
            {
                for (PacketRecord packet = reader.Dequeue(); packet != null; packet = reader.Dequeue())
                {
                    if (packet.FiveTuple != null)
                    {
                        if (!flows.ContainsKey(packet.FiveTuple))
                            flows.Add(packet.FiveTuple, new BasicFlow(packet.FiveTuple));
                        flows[packet.FiveTuple].AddPacket(packet);
                        packets.Add(packet);
                    }
                }
            }
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        TcpClient client = listener.AcceptTcpClient();
                        new Thread(() => Serve(client, flows.Values.ToList(), packets)) { IsBackground = true }.Start();
                    }
                }
                catch (Exception)
                {
                    // the listener was stopped
                }
            }) { IsBackground = true }.Start();
            return listener;
        }

        private static void Serve(TcpClient client, List<BasicFlow> flows, List<PacketRecord> packets)
        {
            using (client)
            {
                try
                {
                    Stream stream = client.GetStream();
                    MemoryStream list = new MemoryStream();
                    new XmlSerializer(typeof(List<BasicFlow>)).Serialize(list, flows);
                    Send(stream, list.ToArray());
                    for (byte[] request = Receive(stream); request != null; request = Receive(stream))
                    {
                        FiveTuple wanted = (FiveTuple)new XmlSerializer(typeof(FiveTuple)).Deserialize(new MemoryStream(request));
                        List<PacketRecord> matching = packets.FindAll(p => p.FiveTuple.Equals(wanted));
                        string path = Path.GetTempFileName();
                        PcapFrame.DataLinkTypeEnum linkType = matching.Count > 0 ? matching[0].GetCaptureRecord().GetHeader().GetSource().GetDataLinkType() : PcapFrame.DataLinkTypeEnum.LINK_LAYER_ETHERNET;
                        using (PcapFileWriter writer = new PcapFileWriter(path, linkType, FileMode.Create, 4096, true, FileAccess.Write, FileShare.None))
                        {
                            foreach (PacketRecord packet in matching)
                                writer.WriteFrame(packet.GetCaptureRecord().EncodeHeader(true, false, 0), packet.GetCaptureRecord().GetPayload(), true);
                        }
                        Send(stream, File.ReadAllBytes(path));
                        File.Delete(path);
                    }
                }
                catch (Exception e)
                {
                    // A broken connection ends only its own thread.
                    Console.Error.WriteLine(e.Message);
                }
            }
        }

        private static void Send(Stream stream, byte[] data)
        {
            MemoryStream message = new MemoryStream();
            for (int offset = 0; offset < data.Length; offset += 255)
            {
                message.WriteByte((byte)Math.Min(255, data.Length - offset));
                message.Write(data, offset, Math.Min(255, data.Length - offset));
            }
            message.WriteByte(0);
            message.WriteTo(stream);
        }

        /// <summary>Reads one message; null once the client has closed the connection.</summary>
        private static byte[] Receive(Stream stream)
        {
            MemoryStream message = new MemoryStream();
            int length;
            while ((length = stream.ReadByte()) > 0)
                message.Write(new BinaryReader(stream).ReadBytes(length), 0, length);
            return length < 0 ? null : message.ToArray();
        }
    }
}
