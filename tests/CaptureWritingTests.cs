using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;
using Timer = System.Windows.Forms.Timer;

public class CaptureWritingTests
{
    private const string A = "10.0.0.1", B = "10.0.0.2", C = "10.0.0.3";

    /// <summary>
    /// Saving two of three flows (as Ctrl+S does) writes exactly their packets in time order, one
    /// of them stored out of order, to the chosen file, which clearing the temporary files keeps and
    /// which opens and analyses again into those two flows.
    /// </summary>
    [Fact]
    public void CaptureOfSelectedFlowsHoldsTheirPacketsInTimeOrder()
    {
        string source = new CaptureBuilder()
            .Add(0, A, 40000, B, 80, 0x02, 0)
            .Add(1, A, 50000, C, 53, null, 12)
            .Add(3, B, 80, A, 40000, 0x12, 0)
            .Add(2, C, 42000, B, 443, 0x18, 5)
            .Add(2.5, C, 53, A, 50000, null, 30)
            .Add(4, A, 40000, B, 80, 0x18, 10)
            .Write();
        List<IFlowListener> chosen = Analyze(source).Where(f => f.FiveTuple.EndPointSmall.Port != 443 && f.FiveTuple.EndPointBig.Port != 443).ToList();
        string path = Path.Combine(Path.GetTempPath(), "saved-" + Guid.NewGuid().ToString("N") + ".pcap");

        Assert.Equal(2, chosen.Count);
        Assert.NotNull(CaptureFile.OpenFromFlows(chosen, path, null));
        IEnumerable<string> expected = CaptureFile.OpenFile(source, 1, null).ReadAllFrames().Where((r, i) => i != 3).Select(Describe).OrderBy(s => s);
        CaptureFile.ClearCache();
        Assert.Equal(expected, CaptureFile.OpenFile(path, 1, null).ReadAllFrames().Select(Describe));
        Assert.Equal(chosen.Select(f => f.FiveTuple).OrderBy(t => t.ToString()), Analyze(path).Select(f => f.FiveTuple).OrderBy(t => t.ToString()));
    }

    /// <summary>
    /// With ExtractForm's default options, three IPv4 packets in random bytes are carved, two with
    /// the Ethernet header before them and one as raw IP; one with a broken header checksum is not.
    /// </summary>
    [Fact]
    public void CarvingFindsIPv4PacketsInRandomBytes()
    {
        byte[] data = new byte[300000];
        new Random(8).NextBytes(data);
        byte[] ethernet = { 2, 0, 0, 0, 0, 2, 2, 0, 0, 0, 0, 1, 8, 0 };
        byte[][] frames = { ethernet.Concat(Ipv4(6, 40)).ToArray(), Ipv4(17, 100), Ipv4(17, 9), ethernet.Concat(Ipv4(6, 0)).ToArray() };
        frames[2][11] ^= 1;
        int[] offsets = { 1000, 70000, 140000, 250000 };
        for (int i = 0; i < frames.Length; i++)
        {
            data[offsets[i] - 1] = 0xFF;
            frames[i].CopyTo(data, offsets[i]);
        }
        string input = Path.Combine(Path.GetTempPath(), "carve-" + Guid.NewGuid().ToString("N") + ".bin");
        File.WriteAllBytes(input, data);

        string output = new PcapExporter().WritePcap(input, input + ".pcapng", false, true, true, true, true);
        List<CaptureRecord> records = CaptureFile.OpenFile(output, 1, null).ReadAllFrames().ToList();

        Assert.Equal(new[] { frames[0], frames[1], frames[3] }, records.Select(r => r.GetPayload()));
        Assert.Equal(new uint[] { 1, 101, 1 }, records.Select(r => (uint)r.GetHeader().GetSource().GetDataLinkType()));
    }

    /// <summary>
    /// Carving a file of plain text from the File menu finds nothing, and the program says so: the
    /// file is chosen in the open dialog, Extract is clicked, and one message follows.
    /// </summary>
    [Fact]
    public void CarvingAFileWithoutPacketsFromTheMenuSaysSo()
    {
        // The output is written in the temporary folder under the input's name, so the input is
        // kept in a folder of its own.
        string input = Path.Combine(Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName, Guid.NewGuid().ToString("N") + ".txt");
        File.WriteAllText(input, string.Concat(Enumerable.Repeat("nothing but plain text here\n", 150)));
        int told = 0;
        using (MainForm main = new MainForm())
        using (Timer answer = new Timer { Interval = 100 })
        {
            Assert.NotEqual(IntPtr.Zero, main.Handle);
            answer.Tick += (sender, e) =>
            {
                // A progress window that an earlier test's load left closing is not a message.
                foreach (Form open in Application.OpenForms.Cast<Form>().Where(f => f != main && !(f is CaptureProgressForm)).ToList())
                {
                    if (open is ExtractForm)
                    {
                        Button extract = (Button)typeof(ExtractForm).GetField("extractButton", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(open);
                        if (extract.Enabled)
                            extract.PerformClick();
                    }
                    else if (open.GetType().GetField("owner", BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(open) is FileDialog dialog)
                    {
                        // Mono's file dialog: the path typed in its file name box, then Open clicked.
                        ((ComboBox)typeof(FileDialog).GetField("fileNameComboBox", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(dialog)).Text = input;
                        ((Button)open.AcceptButton).PerformClick();
                    }
                    else
                    {
                        told++;
                        open.Close();
                    }
                }
            };
            answer.Start();
            ((ToolStripMenuItem)typeof(MainForm).GetField("importFileItem", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(main)).PerformClick();
        }
        Assert.Equal(1, told);
    }

    /// <summary>
    /// Extracting to a path that cannot be written (under a file) is told, and the dialog closes
    /// instead of staying open with its buttons off.
    /// </summary>
    [Fact]
    public void ExtractingToAPathThatCannotBeWrittenSaysSoAndCloses()
    {
        string input = new CaptureBuilder().Add(0, A, 40000, B, 80, 0x02, 0).Write();
        int told = 0;
        using (ExtractForm form = new ExtractForm())
        using (Timer answer = new Timer { Interval = 100 })
        {
            form.SetInputPath(input);
            ((TextBox)typeof(ExtractForm).GetField("outputPathTextBox", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form)).Text = Path.Combine(input, "out.pcap");
            Button extract = (Button)typeof(ExtractForm).GetField("extractButton", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
            DateTime end = DateTime.Now.AddSeconds(5);
            answer.Tick += (sender, e) =>
            {
                // A progress window that an earlier test's load left closing is not a message.
                foreach (Form open in Application.OpenForms.Cast<Form>().Where(f => f != form && !(f is CaptureProgressForm)).ToList())
                {
                    told++;
                    open.Close();
                }
                if (extract.Enabled)
                    extract.PerformClick();
                else if (DateTime.Now > end)
                    form.Close();
            };
            answer.Start();
            form.ShowDialog();
            Assert.True(DateTime.Now < end);
        }
        Assert.Equal(1, told);
    }

    private static List<IFlowListener> Analyze(string path) => FlowAnalysisTests.Analyze(FlowAnalysisTests.Analyzer(false, path), -1, out _, out _);

    private static string Describe(CaptureRecord record) => record.GetHeader().GetTimestamp().ToString("o") + " " + BitConverter.ToString(record.GetPayload());

    /// <summary>An IPv4 packet from 10.0.0.1 to 10.0.0.2 with a correct header checksum.</summary>
    private static byte[] Ipv4(byte protocol, int payloadLength)
    {
        byte[] packet = Enumerable.Repeat((byte)'x', (protocol == 6 ? 40 : 28) + payloadLength).ToArray();
        new byte[] { 0x45, 0, (byte)(packet.Length >> 8), (byte)packet.Length, 0, 1, 0x40, 0, 64, protocol, 0, 0, 10, 0, 0, 1, 10, 0, 0, 2, 0x9C, 0x40, 0, 80 }.CopyTo(packet, 0);
        (protocol == 6 ? new byte[] { 0, 0, 0, 1, 0, 0, 0, 1, 0x50, 0x18 } : new byte[] { (byte)((packet.Length - 20) >> 8), (byte)(packet.Length - 20) }).CopyTo(packet, 24);
        int sum = 0;
        for (int i = 0; i < 20; i += 2)
            sum += packet[i] << 8 | packet[i + 1];
        sum = ~((sum & 0xFFFF) + (sum >> 16));
        packet[10] = (byte)(sum >> 8);
        packet[11] = (byte)sum;
        return packet;
    }
}
