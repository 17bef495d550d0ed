using System;
using System.Collections.Generic;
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
                Rows(form, "hostGrid", "Service_ID", "Client_IP", "Server_IP", "Server_Port", "Transport", "Flows", "Client_Payload_Bytes", "Server_Payload_Bytes"));
            // D, seen only in packets without payload, has no flow to show it by. A's bytes are the
            // payloads of its two flows, each counted once.
            Assert.Equal(new[] { $"0 {A} 2 22 50", $"1 {B} 1 20 10", $"2 {C} 1 30 12" }, Rows(form, "HostGrid", "Host_ID", "IP", "Flows", "Bytes_Sent", "Bytes_Received"));
            Assert.Equal(new[] { first }, Get<ListView>(form, "SummaryList").Items.Cast<ListViewItem>().Select(item => (string)item.Tag));
        }
    }

    private static void Load(MainForm form, string path) =>
        typeof(MainForm).GetMethod("LoadPaths", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, new object[] { new List<string> { path }, true });

    private static IEnumerable<string> Rows(MainForm form, string grid, params string[] columns) =>
        Get<DataGridView>(form, grid).Rows.Cast<DataGridViewRow>().Select(row => string.Join(" ", columns.Select(column => row.Cells[column].Value)));

    private static T Get<T>(MainForm form, string field) => (T)typeof(MainForm).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
}
