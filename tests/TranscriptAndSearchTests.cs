using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using System.Windows.Forms;
using FlowUtils;
using Xunit;

/// <summary>
/// The transcript window and the payload search check the licence in their constructors, and the
/// check stays in force: these tests begin behind it, with the form made as its constructor makes
/// it once the check has passed (Form's constructor and the designer code).
/// </summary>
public class TranscriptAndSearchTests
{
    private const string Client = "10.0.0.1", Server = "10.0.0.2";
    private const byte Syn = 0x02, SynAck = 0x12, PshAck = 0x18;

    /// <summary>
    /// A TCP flow whose client sends "Hello ", then "world" ahead of its turn, "big " to fill the
    /// gap and "Hello " once more; the server answers "OK".
    /// </summary>
    private static IFlowListener TwoWayFlow() => Assert.Single(Analyze(new CaptureBuilder()
        .Add(0, Client, 40000, Server, 80, Syn, 0, null, 100)
        .Add(1, Server, 80, Client, 40000, SynAck, 0, null, 500)
        .Add(2, Client, 40000, Server, 80, PshAck, 0, "Hello ", 101)
        .Add(3, Client, 40000, Server, 80, PshAck, 0, "world", 111)
        .Add(4, Client, 40000, Server, 80, PshAck, 0, "big ", 107)
        .Add(5, Client, 40000, Server, 80, PshAck, 0, "Hello ", 101)
        .Add(6, Server, 80, Client, 40000, PshAck, 0, "OK", 501)));

    [Fact]
    public void TranscriptShowsBothDirectionsInOrderAsAsciiAndHex()
    {
        using (FlowTranscriptForm form = Behind<FlowTranscriptForm>())
        {
            Set(form, "Flow", TwoWayFlow());
            ComboBox encodings = Get<ComboBox>(form, "EncodingBox");
            RichTextBox transcript = Get<RichTextBox>(form, "TranscriptBox");
            encodings.Items.AddRange(new object[] { FlowTranscriptForm.TranscriptEncoding.Ascii, FlowTranscriptForm.TranscriptEncoding.Hex });
            string[] payloads = { "Hello ", "world", "big ", "Hello ", "OK" };

            encodings.SelectedItem = FlowTranscriptForm.TranscriptEncoding.Ascii;
            Assert.Equal(string.Concat(payloads.Select(p => p + "\n")), transcript.Text);

            // Each byte in the program's hex format, followed by a space.
            encodings.SelectedItem = FlowTranscriptForm.TranscriptEncoding.Hex;
            Assert.Equal(string.Concat(payloads.Select(p => string.Concat(Encoding.ASCII.GetBytes(p).Select(b => b.ToString(StringTable.Get(-1748557442)) + " ")) + "\n")), transcript.Text);

            // The extra timestamped mode shows the SYN, which has no payload, by its header rows:
            // time, direction, hop limit, flags, sequence and acknowledgment.
            encodings.Items.Add(FlowTranscriptForm.TranscriptEncoding.Time_Hex_ASCII_Extra);
            encodings.SelectedItem = FlowTranscriptForm.TranscriptEncoding.Time_Hex_ASCII_Extra;
            Assert.Equal(new[] { CaptureBuilder.Start.ToString(StringTable.Get(-1748555954)), StringTable.Get(-1748555946), StringTable.Get(-1748556140) + 64,
                StringTable.Get(-1748556061) + "SYN", StringTable.Get(-1748556089) + 100, StringTable.Get(-1748556078) + 0 }, transcript.Lines.Take(6));

            // A later fragment of a TCP segment (fragment offset 128) has no TCP header, yet its
            // rows are shown: 30 bytes take the first two, the hop limit is the third.
            string fragment = new CaptureBuilder().Add(0, Client, 40000, Server, 80, PshAck, 10).Write();
            byte[] bytes = File.ReadAllBytes(fragment);
            bytes[61] = 0x10;
            File.WriteAllBytes(fragment, bytes);
            Set(form, "Flow", Assert.Single(FlowAnalysisTests.Analyze(FlowAnalysisTests.Analyzer(false, fragment), -1, out _, out _)));
            Call(form, "RenderTranscript");
            Assert.Equal(StringTable.Get(-1748556140) + 64, transcript.Lines[2]);
        }
    }

    [Fact]
    public void SavingTheClientDirectionWritesItsReassembledBytes()
    {
        using (FlowTranscriptForm form = Behind<FlowTranscriptForm>())
        {
            IFlowListener flow = TwoWayFlow();
            Set(form, "Flow", flow);
            Set(form, "LocalEndPoint", flow.InitiatingEndPoint);
            Set(form, "RemoteEndPoint", flow.FiveTuple.EndPointBig.Equals(flow.InitiatingEndPoint) ? flow.FiveTuple.EndPointSmall : flow.FiveTuple.EndPointBig);
            string path = Path.GetTempFileName();
            Call(form, "WriteFlowToFile", true, path);
            Assert.Equal("Hello big world", File.ReadAllText(path));
        }
    }

    /// <summary>
    /// Of three flows, one holds "kiwi" as it is and one holds "my plum" in Base64: each word finds
    /// its flow only, and a text under three characters is refused with a message.
    /// </summary>
    [Fact]
    public void SearchFindsTheOneFlowWithTheWordPlainOrInBase64()
    {
        List<IFlowListener> flows = Analyze(new CaptureBuilder()
            .Add(0, Client, 40000, Server, 80, PshAck, 0, "a kiwi tree")
            .Add(1, Client, 40001, Server, 80, PshAck, 0, Convert.ToBase64String(Encoding.ASCII.GetBytes("my plum")))
            .Add(2, Client, 40002, Server, 80, PshAck, 0, "nothing here"));

        Assert.Equal(new[] { 40000 }, Search(flows, "kiwi"));
        Assert.Equal(new[] { 40001 }, Search(flows, "plum"));
        Assert.Null(Search(flows, "ki"));
        // Stop, pressed before the search reaches the capture, leaves the dialog without a result.
        Assert.Null(Search(flows, "kiwi", true));
    }

    /// <summary>
    /// Searches as the Start button does, in ASCII, Base64, code page 1251 and UTF-8 (with this
    /// build's empty hidden strings, the code page test takes every later encoding for a code page),
    /// and gives the client ports of the flows found, or null when the dialog has no OK result (as
    /// its caller takes it). Each search, ended or stopped, leaves the progress timer stopped.
    /// </summary>
    private static IEnumerable<int> Search(List<IFlowListener> flows, string text, bool stop = false)
    {
        using (PayloadEncoderForm form = Behind<PayloadEncoderForm>())
        using (Answer(form, open => { }))
        {
            Set(form, "flowTimestamps", new ConcurrentDictionary<FiveTuple, List<DateTime>>());
            Set(form, "progressTimer", new Timer());
            Set(form, "streamSessions", new SortedList<CaptureFile, List<ConversationFlow>>());
            Call(form, "IndexStreams", null, new DoWorkEventArgs(flows));
            CheckedListBox encodings = Get<CheckedListBox>(form, "encodingList");
            foreach (object encoding in Enum.GetValues(typeof(PayloadEncoderForm).GetNestedType("PayloadEncodings", BindingFlags.NonPublic)))
                encodings.Items.Add(encoding, new[] { "ASCII", "Base64", "CodePage1251", "UTF8" }.Contains(encoding.ToString()));
            Get<TextBox>(form, "searchTextBox").Text = text;
            // The search ends by calling back the dialog, which has a window when shown.
            Assert.NotEqual(IntPtr.Zero, form.Handle);
            lock (Get<object>(form, "streamSessions"))
            {
                Call(form, "OnStartClicked", null, EventArgs.Empty);
                if (stop)
                    Call(form, "OnStopClicked", null, EventArgs.Empty);
            }
            for (BackgroundWorker worker = Get<BackgroundWorker>(form, "searchWorker"); worker != null && worker.IsBusy;)
                Application.DoEvents();
            Assert.False(Get<Timer>(form, "progressTimer").Enabled);
            return form.DialogResult != DialogResult.OK ? null : form.SnapshotFlows().Keys.Select(tuple => tuple.EndPointSmall.Address.ToString() == Client ? tuple.EndPointSmall.Port : tuple.EndPointBig.Port).ToList();
        }
    }

    /// <summary>
    /// The flow list dialog, closed with OK while it lists two of three flows, has exactly those
    /// two selected in the flows table. Its text patterns are hidden in this build, so the test
    /// puts the five-tuples in the dialog's list as parsing them would.
    /// </summary>
    [Fact]
    public void FlowListSelectsExactlyTheListedFlows()
    {
        List<IFlowListener> flows = Analyze(new CaptureBuilder()
            .Add(0, Client, 40000, Server, 80, PshAck, 1)
            .Add(1, Client, 40001, Server, 80, PshAck, 1)
            .Add(2, Client, 40002, Server, 80, PshAck, 1));
        HashSet<FiveTuple> listed = new HashSet<FiveTuple> { flows[0].FiveTuple, flows[2].FiveTuple };
        using (MainForm main = new MainForm())
        using (Answer(main, open => (open as FlowListForm)?.GetFlowTuples().UnionWith(listed)))
        {
            Assert.NotEqual(IntPtr.Zero, main.Handle);
            Call(main, "BuildHostReports", flows);
            Call(main, "OnFlowListClick", null, EventArgs.Empty);
            List<IFlowListener> sessions = Get<List<IFlowListener>>(main, "Sessions");
            Assert.Equal(listed.OrderBy(t => t), Get<DataGridView>(main, "SessionGrid").SelectedRows.Cast<DataGridViewRow>().Select(row => sessions[(int)((System.Data.DataRowView)row.DataBoundItem).Row[0]].FiveTuple).OrderBy(t => t));
        }
    }

    private static List<IFlowListener> Analyze(CaptureBuilder capture) =>
        FlowAnalysisTests.Analyze(FlowAnalysisTests.Analyzer(false, capture.Write()), -1, out _, out _);

    /// <summary>Answers each dialog that opens over the owner, as a user would, and OKs it.</summary>
    private static Timer Answer(Form owner, Action<Form> answer)
    {
        Timer timer = new Timer { Interval = 100 };
        timer.Tick += (sender, e) =>
        {
            foreach (Form open in Application.OpenForms.Cast<Form>().Where(f => f != owner).ToList())
            {
                answer(open);
                open.DialogResult = DialogResult.OK;
            }
        };
        timer.Start();
        return timer;
    }

    private static T Behind<T>() where T : Form
    {
        T form = (T)FormatterServices.GetUninitializedObject(typeof(T));
        typeof(Form).GetConstructor(Type.EmptyTypes).Invoke(form, null);
        Call(form, "InitializeComponent");
        return form;
    }

    private static object Call(object target, string method, params object[] arguments) =>
        target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, arguments);

    private static T Get<T>(object target, string field) => (T)target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);

    private static void Set(object target, string field, object value) => target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
}
