using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Xunit;

public class RemoteFlowsTests
{
    /// <summary>
    /// The picker connects to the replacement peer on this machine and lists the flows of the
    /// peer's capture; wrapped as OnOpenRemoteFlowsClick wraps them, each flow fetches its own packets,
    /// one request after another over the same connection.
    /// </summary>
    [Fact]
    public void PickerListsRemoteFlowsAndCachedFlowsFetchTheirPackets()
    {
        int port = new Random().Next(1024, 60000);
        string capture = new CaptureBuilder()
            .Add(0, "10.0.0.1", port, "10.0.0.2", 80, 0x02, 0)
            .Add(1, "10.0.0.2", 80, "10.0.0.1", port, 0x12, 0)
            .Add(2, "10.0.0.3", 53, "10.0.0.1", port, null, 30)
            .Add(3, "10.0.0.1", port, "10.0.0.2", 80, 0x18, 10)
            .Write();
        TcpListener peer = FlowPeer.Program.Start(capture, 0);
        using (AddressPickerForm picker = new AddressPickerForm())
        {
            try
            {
                picker.Open("127.0.0.1:" + ((IPEndPoint)peer.LocalEndpoint).Port);
                Assert.Equal(new[] { $"10.0.0.1:{port} 3", $"10.0.0.3:53 1" },
                    picker.GetFlows().Select(f => $"{f.InitiatingEndPoint} {f.GetFrameCount()}").OrderBy(s => s));
                foreach (FlowUtils.BasicFlow flow in picker.GetFlows())
                {
                    CachedFlow cached = new CachedFlow(flow, picker.GetEngine(), new List<ConnectionInfo>(), new List<IIndexSource>(), false, null);
                    string fetched = cached.GetFileRanges().Keys.Single().GetFile().FullName;
                    Assert.Equal(Frames(capture).Where(p => p.FiveTuple.Equals(flow.FiveTuple)).Select(p => p.GetFrame().Data), Frames(fetched).Select(p => p.GetFrame().Data));
                    Assert.Equal(flow.GetFrameCount(), cached.GetFlow().GetFrameCount());
                    File.Delete(fetched);
                }
            }
            finally
            {
                picker.GetEngine()?.Shutdown();
                peer.Stop();
            }
        }
    }

    private static List<PacketRecord> Frames(string path)
    {
        List<PacketRecord> frames = new List<PacketRecord>();
        using (PacketPipeline reader = new PacketPipeline(CaptureFile.OpenFile(path, 0, null), null, false))
        {
            for (PacketRecord packet = reader.Dequeue(); packet != null; packet = reader.Dequeue())
                frames.Add(packet);
        }
        return frames;
    }
}
