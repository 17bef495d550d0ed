using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using PacketParser.Packets;
using Xunit;
using Timer = System.Windows.Forms.Timer;

public class MainWindowTests
{
    private const string A = "10.0.0.1", B = "10.0.0.2", C = "10.0.0.3", D = "10.0.0.4";

    /// <summary>
    /// The window is constructed behind the licence check and given its handle, but not shown, so
    /// the licence re-check on Shown does not run. Captures are opened as Ctrl+O opens them
    /// (LoadPaths); a second capture asked for while the first is read is refused with a message,
    /// which the timer closes as it opens.
    /// </summary>
    [Fact]
    public void OpeningACaptureFillsTheThreeTabsAndASecondLoadWhileItRunsIsRefused()
    {
        string first = new CaptureBuilder()
            .Add(0, A, 40000, B, 80, 0x02, 0).Add(1, B, 80, A, 40000, 0x12, 0)
            .Add(2, A, 40000, B, 80, 0x18, 10).Add(3, B, 80, A, 40000, 0x18, 20)
            .Add(4, A, 50000, C, 53, null, 12).Add(5, C, 53, A, 50000, null, 30)
            .Add(6, D, 41000, B, 22, 0x02, 0).Add(7, B, 22, D, 41000, 0x14, 0).Write();
        string second = new CaptureBuilder().Add(0, C, 42000, B, 443, 0x18, 5).Write();
        using (MainForm form = new MainForm())
        using (Timer closer = new Timer { Interval = 50 })
        {
            IntPtr handle = form.Handle;
            int refused = 0;
            closer.Tick += (sender, e) => { foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList()) { box.Close(); refused++; } };
            closer.Start();
            Load(form, first);
            Load(form, second);
            for (DateTime end = DateTime.Now.AddSeconds(30); Get<object>(form, "jobState").ToString() != "Done" && DateTime.Now < end; Thread.Sleep(10))
                Application.DoEvents();

            Assert.Equal(1, refused);
            string tcp = IPv4Packet.RFC1700Protocols.TCP.ToString(), udp = IPv4Packet.RFC1700Protocols.UDP.ToString();
            Assert.Equal(new[] { $"0 {A} 40000 {B} 80 {tcp} 4", $"1 {A} 50000 {C} 53 {udp} 2" },
                Rows(form, "SessionGrid", "Flow_ID", "Client_IP", "Client_Port", "Server_IP", "Server_Port", "Transport", "Frames"));
            Assert.Equal(new[] { $"0 {A} {B} 80 {tcp} 1 10 20", $"1 {A} {C} 53 {udp} 1 12 30" },
                Rows(form, "PeerGrid", "Service_ID", "Client_IP", "Server_IP", "Server_Port", "Transport", "Flows", "Client_Payload_Bytes", "Server_Payload_Bytes"));
            // D, seen only in packets without payload, has no flow to show it by. A's bytes are the
            // payloads of its two flows, each counted once.
            Assert.Equal(new[] { $"0 {A} 2 22 50", $"1 {B} 1 20 10", $"2 {C} 1 30 12" }, Rows(form, "HostGrid", "Host_ID", "IP", "Flows", "Bytes_Sent", "Bytes_Received"));
            Assert.Equal(new[] { first }, Get<ListView>(form, "SummaryList").Items.Cast<ListViewItem>().Select(item => (string)item.Tag));
        }
    }

    /// <summary>
    /// A load that ends without results (the first packet of a pcapng file names an interface the
    /// file lacks; packets without payload make no flow; a capture over the 500 GB limit) says so
    /// where it fails, closes its progress window and enables the menu again, and the next capture
    /// loads.
    /// </summary>
    [Fact]
    public void ALoadThatEndsWithoutResultsLeavesTheWindowReadyForTheNext()
    {
        string good = new CaptureBuilder().Add(0, A, 40000, B, 80, 0x18, 10).Write();
        string empty = new CaptureBuilder().Add(0, A, 40000, B, 80, 0x02, 0).Add(1, B, 80, A, 40000, 0x12, 0).Write();
        byte[] data = CaptureReadingTests.PcapNg(true, new[] { CaptureReadingTests.TcpFrame });
        new byte[] { 5, 0, 0, 0 }.CopyTo(data, 28 + 32 + 8);
        string unknownInterface = Path.Combine(Path.GetTempPath(), "capture-" + Guid.NewGuid().ToString("N") + ".pcapng");
        File.WriteAllBytes(unknownInterface, data);
        // A pcap header and then 501 GB of zeros that are never written (a sparse file).
        string over = Path.Combine(Path.GetTempPath(), "capture-" + Guid.NewGuid().ToString("N") + ".pcap");
        using (FileStream file = File.Create(over))
        {
            file.Write(File.ReadAllBytes(good), 0, 24);
            file.SetLength(501L << 30);
        }
        List<string> seen = new List<string>();
        try
        {
            using (MainForm form = new MainForm())
            using (Timer closer = new Timer { Interval = 50 })
            {
                IntPtr handle = form.Handle;
                int told = 0;
                closer.Tick += (sender, e) => { foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList()) { box.Close(); told++; } };
                closer.Start();
                foreach (string path in new[] { unknownInterface, good, empty, good, over, good })
                {
                    told = 0;
                    Load(form, path);
                    for (DateTime end = DateTime.Now.AddSeconds(10); Get<object>(form, "jobState").ToString() == "Running" && DateTime.Now < end; Thread.Sleep(10))
                        Application.DoEvents();
                    seen.Add($"{told} {Get<object>(form, "jobState")} {Get<ToolStripMenuItem>(form, "payloadSearchItem").Enabled} {Application.OpenForms.OfType<CaptureProgressForm>().Count()}");
                }
            }
        }
        finally
        {
            File.Delete(over);
        }
        Assert.Equal(new[] { "1 Idle True 0", "0 Done True 0", "0 Idle True 0", "0 Done True 0", "1 Idle True 0", "0 Done True 0" }, seen);
    }

    /// <summary>
    /// Saving the selected flows (Ctrl+S) where no file can be made says so. sysfs takes no new
    /// file, not even from root.
    /// </summary>
    [Fact]
    public void SavingSelectedFlowsWhereNoFileCanBeMadeSaysSo()
    {
        string source = new CaptureBuilder().Add(0, A, 40000, B, 80, 0x18, 10).Write();
        string target = "/sys/saved-" + Guid.NewGuid().ToString("N") + ".pcap";
        int told = 0;
        using (MainForm form = new MainForm())
        using (Timer answer = new Timer { Interval = 50 })
        {
            IntPtr handle = form.Handle;
            Load(form, source);
            for (DateTime end = DateTime.Now.AddSeconds(30); Get<object>(form, "jobState").ToString() != "Done" && DateTime.Now < end; Thread.Sleep(10))
                Application.DoEvents();
            Get<DataGridView>(form, "SessionGrid").Rows[0].Selected = true;
            answer.Tick += (sender, e) =>
            {
                foreach (Form open in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
                {
                    if (open.GetType().GetField("owner", BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(open) is FileDialog dialog)
                    {
                        // Mono's file dialog: the path typed in its file name box, then Save clicked.
                        ((ComboBox)typeof(FileDialog).GetField("fileNameComboBox", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(dialog)).Text = target;
                        ((Button)open.AcceptButton).PerformClick();
                    }
                    else
                    {
                        told += open.Text == typeof(UnauthorizedAccessException).ToString() ? 1 : 0;
                        open.Close();
                    }
                }
            };
            answer.Start();
            Get<ToolStripMenuItem>(form, "exportFlowsItem").PerformClick();
        }
        Assert.Equal(1, told);
    }

    private static void Load(MainForm form, string path) =>
        typeof(MainForm).GetMethod("LoadPaths", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, new object[] { new List<string> { path }, true });

    private static IEnumerable<string> Rows(MainForm form, string grid, params string[] columns) =>
        Get<DataGridView>(form, grid).Rows.Cast<DataGridViewRow>().Select(row => string.Join(" ", columns.Select(column => row.Cells[column].Value)));

    private static T Get<T>(MainForm form, string field) => (T)typeof(MainForm).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
}
