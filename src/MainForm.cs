/*
 * Loads capture files into the main window and analyses them. StartAnalysis expands the chosen
 * paths, parses an optional flow filter from the filter box and starts a worker thread, guarded by
 * jobState. AnalyzeFiles opens each file, enforces a total size limit, adds rows to the file list
 * and runs a FlowAnalyzer; the resulting flows, host statistics and round-trip trackers go to
 * PopulateTables. The empty-result path and the handled failure paths call EndRun, which puts
 * jobState back to Idle and re-enables the menu items StartAnalysis disabled. BuildHostReports is
 * a second route to PopulateTables that rebuilds the host and tracker maps from a finished flow
 * list.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.IO;
using System.Net;
using FlowUtils;

public sealed partial class MainForm : Form
{
    private List<ConnectionInfo> serviceFilters;
    private List<IIndexSource> captures;
    /// <summary>
    /// Per-mode port maps, keyed by the detection mode chosen in detectionCombo. The constructor
    /// creates it empty, so GetProtocolPorts returns null until an entry for the selected mode is
    /// added.
    /// </summary>
    private Dictionary<ProtocolDetectionMode, Dictionary<string, int>> protocolPorts;
    private List<IFlowListener> Sessions;
    private List<FlowRoundTripTracker> Peers;
    private List<HostStatistics> Hosts;
    private DataTable SessionTable;
    private DataTable PeerTable;
    private DataTable HostTable;
    /// <summary>
    /// Created empty in the constructor, next to the session table; being a SortedList, it keeps
    /// its entries ordered by their int key.
    /// </summary>
    private SortedList<int, object> Entries;
    private System.Globalization.NumberFormatInfo numberFormat;
    /// <summary>
    /// These three id sets all start empty in the constructor; nothing in this code adds to or
    /// reads them.
    /// </summary>
    private HashSet<int> MarkedIds;
    private HashSet<int> HiddenIds;
    private HashSet<int> PinnedIds;
    /// <summary>
    /// Gate for loading: StartAnalysis refuses a new load while this is Running, and EndRun sets it
    /// back to Idle.
    /// </summary>
    private JobState jobState;
    private readonly ToolTip hintToolTip = new ToolTip();
    /// <summary>
    /// Filter built from filterBox by StartAnalysis just before the worker starts. It is null when
    /// the box is empty, equals the fixed table string, or fails to parse or validate.
    /// </summary>
    private IMembershipSet<FiveTuple> flowFilter;
    private List<FilteredGridControl> Views;
    private AppDataPaths appSettings;
    private IdleStreamGuard activeCapture;
    private System.ComponentModel.IContainer components;
    private OpenFileDialog OpenDialog;
    private DataGridView SessionGrid;
    private ContextMenuStrip flowGridMenu;
    private ToolStripMenuItem copyRowsMenuItem;
    private SaveFileDialog saveDialog;
    private MenuStrip mainMenu;
    private ToolStripMenuItem fileMenu;
    private ToolStripMenuItem openItem;
    private ToolStripMenuItem openFolderItem;
    private ToolStripMenuItem exportFlowsItem;
    private ToolStripMenuItem editMenu;
    private ToolStripMenuItem helpMenu;
    private ToolStripSeparator separatorA;
    private ToolStripMenuItem clearAllItem;
    private ToolStripSeparator separatorB;
    private ListView SummaryList;
    private ColumnHeader fileNameHeader;
    private ColumnHeader fileSizeHeader;
    private ColumnHeader fileHashHeader;
    private ColumnHeader linkTypeHeader;
    private SplitContainer mainSplit;
    private SplitContainer lowerSplit;
    private GroupBox filterGroup;
    private TextBox LogBox;
    private ColumnHeader byteOrderHeader;
    private FolderBrowserDialog FolderDialog;
    private ContextMenuStrip GridMenu;
    private ToolStripMenuItem openWithMenu;
    private ToolStripMenuItem chooseProgramItem;
    private OpenFileDialog programDialog;
    private ToolStripSeparator separatorC;
    private SplitContainer rightSplit;
    private GroupBox detailsGroup;
    private ToolStripMenuItem copyCaptureFileItem;
    private ToolStripMenuItem contactItem;
    private ToolStripSeparator separatorD;
    private ToolStripMenuItem exitItem;
    private ColumnHeader fileNumberHeader;
    private ToolStripMenuItem toolItemC;
    private ToolStripSeparator separatorE;
    private ToolStripMenuItem toolItemE;
    private PictureBox previewBox;
    private ToolStripMenuItem clearSelectionMenuItem;
    private ToolStripMenuItem editClearSelectionItem;
    private ToolStripMenuItem openUrlItem;
    private ToolStripTextBox addressBox;
    private TabControl mainTabs;
    private TabPage SessionsTab;
    private TabPage HostsTab;
    private DataGridView HostGrid;
    private ToolStripMenuItem reloadItem;
    private ToolStripSeparator separatorF;
    private ToolStripMenuItem hideRowsMenuItem;
    private ToolStripMenuItem payloadSearchItem;
    private ToolStripMenuItem editHideRowsItem;
    private CheckBox SelectedOnlyBox;
    private ToolStripMenuItem importFileItem;
    private OpenFileDialog filterDialog;
    private ToolStripMenuItem servicesItemW;
    private ToolStripMenuItem servicesItemX;
    private ToolStripMenuItem selectFlowsMenu;
    private ToolStripMenuItem openCaptureFilesItem;
    private ToolStripMenuItem flowListItem;
    private ToolStripMenuItem invertSelectionMenuItem;
    private ToolStripMenuItem editInvertSelectionItem;
    private TextBox filterBox;
    private ToolStripMenuItem unhideAllRowsItem;
    private ToolStripMenuItem invertHiddenRowsItem;
    private ToolStripSeparator separatorG;
    private ToolStripSeparator separatorH;
    private CheckBox aggregateCheck;
    private ColumnHeader filePathHeader;
    private Panel hostPanel;
    private ToolStripMenuItem viewMenu;
    private ToolStripMenuItem hostItemM;
    private ToolStripMenuItem hostItemN;
    private ToolStripMenuItem hostItemO;
    private ToolStripMenuItem hostItemP;
    private ToolStripMenuItem hostItemQ;
    private ToolStripMenuItem hostItemR;
    private ToolStripMenuItem hostItemS;
    private ContextMenuStrip fileListMenu;
    private ToolStripMenuItem removeFilesItem;
    private ToolStripMenuItem removeAndReloadItem;
    private TabPage PeersTab;
    private DataGridView PeerGrid;
    private ContextMenuStrip peerGridMenu;
    private NumericUpDown limitInput;
    private Label maxFlowsLabel;
    private ContextMenuStrip hostGridMenu;
    private FilteredGridControl PeerView;
    private FilteredGridControl HostView;
    private FilteredGridControl SessionView;
    private ToolStripMenuItem openRemoteFlowsItem;
    private ComboBox detectionCombo;
    private CheckBox ShowAllBox;
    private ToolStripMenuItem saveCaptureAsItem;
    private Panel optionsPanel;
    private ToolStripMenuItem recentFilesMenu;
    private ToolStripMenuItem menuItemL;
    private ToolStripSeparator separatorM;
    private ToolStripMenuItem goToRowItem;
    private ToolStripMenuItem copyHashItem;
    private ToolStripMenuItem copyPathItem;
    /// <summary>
    /// Starts as Rectangle.Empty; nothing in this code changes it.
    /// </summary>
    private Rectangle DragBounds = Rectangle.Empty;

    public MainForm()
    {
        // Copies the NumberFormat of a culture named by a table string, then overrides it: digits
        // are grouped in threes with the table's separator, and there are no decimals. For
        // example, 1234567 is written as 1, 234, 567 with that separator between the groups.
        // AddFileItems uses this format for the file size column.
        numberFormat = new System.Globalization.CultureInfo(StringTable.Get(-1748540283), false).NumberFormat;
        numberFormat.NumberGroupSeparator = StringTable.Get(-1748540279);
        numberFormat.NumberGroupSizes = new int[] { 3 };
        numberFormat.NumberDecimalDigits = 0;

        // The id sets and jobState are set before InitializeComponent, so designer-triggered
        // events already find them non-null and the job Idle.
        MarkedIds = new HashSet<int>();
        HiddenIds = new HashSet<int>();
        PinnedIds = new HashSet<int>();
        jobState = JobState.Idle;

        InitializeComponent();
        // This must come after InitializeComponent, which creates the combo box and the three
        // FilteredGridControl views. The combo lists the enum's values, so
        // SelectedValue.ToString() gives an enum name that SelectedDetectionMode can parse back.
        detectionCombo.DataSource = System.Enum.GetValues(typeof(ProtocolDetectionMode));

        // The views are listed in the order sessions, peers, hosts.
        Views = new List<FilteredGridControl>();
        Views.Add(SessionView);
        Views.Add(PeerView);
        Views.Add(HostView);

        appSettings = new AppDataPaths();

        // Set alternating row colors
        DataGridViewCellStyle dchs = new DataGridViewCellStyle();
        // One style object is shared by all three grids, so a change to its BackColor affects
        // every grid.
        dchs.BackColor = Color.FromArgb(236, 236, 236);
        SessionGrid.AlternatingRowsDefaultCellStyle = dchs;
        PeerGrid.AlternatingRowsDefaultCellStyle = dchs;
        HostGrid.AlternatingRowsDefaultCellStyle = dchs;

        // Set user interface options based on settings file
        ApplyFontSize(appSettings.DefaultFontSize);

        // Set title of main window
        Text = Text + StringTable.Get(-1748540271);
        // The trial suffix is added after the base title suffix, so it always appears last in the
        // window title.
        if (LicenseInfo.GetInstance().IsTrialLicense())
        {
            Text = Text + StringTable.Get(-1748540184);
        }

        #region DataGridView Column Defintions
        // The column order and types of these tables set how the grids show their data. An
        // IPAddress column holds the address object itself, and Gantt_Chart holds an Image for
        // each row.
        SessionTable = new DataTable();
        SessionTable.Columns.Add(new DataColumn(FlowColumn.Flow_ID.ToString(), typeof(Int32)));
        SessionTable.Columns.Add(new DataColumn(FlowColumn.Client_IP.ToString(), typeof(IPAddress)));
        SessionTable.Columns.Add(new DataColumn(FlowColumn.Client_Port.ToString(), typeof(Int32)));
        SessionTable.Columns.Add(new DataColumn(FlowColumn.Server_IP.ToString(), typeof(IPAddress)));
        SessionTable.Columns.Add(new DataColumn(FlowColumn.Server_Port.ToString(), typeof(Int32)));
        SessionTable.Columns.Add(new DataColumn(FlowColumn.Transport.ToString(), typeof(string)));
        SessionTable.Columns.Add(FlowColumn.Protocol.ToString(), typeof(string));
        SessionTable.Columns.Add(FlowColumn.Sub_Proto.ToString(), typeof(string));
        SessionTable.Columns.Add(new DataColumn(FlowColumn.Hostname.ToString(), typeof(string)));
        SessionTable.Columns.Add(new DataColumn(FlowColumn.Alexa_Domain.ToString(), typeof(string)));
        SessionTable.Columns.Add(new DataColumn(FlowColumn.Umbrella_Domain.ToString(), typeof(string)));
        SessionTable.Columns.Add(new DataColumn(FlowColumn.ASN.ToString(), typeof(Int32)));
        SessionTable.Columns.Add(new DataColumn(FlowColumn.AS_Org.ToString(), typeof(string)));
        SessionTable.Columns.Add(new DataColumn(FlowColumn.Start.ToString(), typeof(DateTime)));
        SessionTable.Columns.Add(new DataColumn(FlowColumn.End.ToString(), typeof(DateTime)));
        SessionTable.Columns.Add(new DataColumn(FlowColumn.Duration.ToString(), typeof(TimeSpan)));
        SessionTable.Columns.Add(new DataColumn(FlowColumn.Frames.ToString(), typeof(Int64)));
        SessionTable.Columns.Add(new DataColumn(FlowColumn.Payload_Bytes.ToString(), typeof(Int64)));
        SessionTable.Columns.Add(new DataColumn(FlowColumn.PCR.ToString(), typeof(double)));
        SessionTable.Columns.Add(new DataColumn(FlowColumn.TCP_Flags.ToString(), typeof(string)));
        SessionTable.Columns.Add(new DataColumn(FlowColumn.Protocol_Certainty.ToString(), typeof(double)));
        SessionTable.Columns.Add(new DataColumn(FlowColumn.iRTT_ms.ToString(), typeof(double)));
        SessionTable.Columns.Add(new DataColumn(FlowColumn.File_ID.ToString(), typeof(string)));
        SessionTable.Columns.Add(new DataColumn(FlowColumn.Gantt_Chart.ToString(), typeof(Image)));
        Entries = new SortedList<int, object>();

        // The peer table has one row per service. Unlike the session table, it keeps separate
        // client and server payload byte counts.
        PeerTable = new DataTable();
        PeerTable.Columns.Add(new DataColumn(ServiceColumn.Service_ID.ToString(), typeof(Int32)));
        PeerTable.Columns.Add(new DataColumn(ServiceColumn.Client_IP.ToString(), typeof(IPAddress)));
        PeerTable.Columns.Add(new DataColumn(ServiceColumn.Server_IP.ToString(), typeof(IPAddress)));
        PeerTable.Columns.Add(new DataColumn(ServiceColumn.Server_Port.ToString(), typeof(Int32)));
        PeerTable.Columns.Add(new DataColumn(ServiceColumn.Transport.ToString(), typeof(string)));
        PeerTable.Columns.Add(new DataColumn(ServiceColumn.Protocol.ToString(), typeof(string)));
        PeerTable.Columns.Add(new DataColumn(ServiceColumn.Hostname.ToString(), typeof(string)));
        PeerTable.Columns.Add(new DataColumn(ServiceColumn.Alexa_Domain.ToString(), typeof(string)));
        PeerTable.Columns.Add(new DataColumn(ServiceColumn.Umbrella_Domain.ToString(), typeof(string)));
        PeerTable.Columns.Add(new DataColumn(ServiceColumn.Flows.ToString(), typeof(Int32)));
        PeerTable.Columns.Add(new DataColumn(ServiceColumn.Total_Duration.ToString(), typeof(TimeSpan)));
        PeerTable.Columns.Add(new DataColumn(ServiceColumn.Periodicity.ToString(), typeof(double)));
        PeerTable.Columns.Add(new DataColumn(ServiceColumn.Period.ToString(), typeof(TimeSpan)));
        PeerTable.Columns.Add(new DataColumn(ServiceColumn.iRTT_ms.ToString(), typeof(double)));
        PeerTable.Columns.Add(new DataColumn(ServiceColumn.ASN.ToString(), typeof(Int32)));
        PeerTable.Columns.Add(new DataColumn(ServiceColumn.AS_Org.ToString(), typeof(string)));
        PeerTable.Columns.Add(new DataColumn(ServiceColumn.Client_Payload_Bytes.ToString(), typeof(Int64)));
        PeerTable.Columns.Add(new DataColumn(ServiceColumn.Server_Payload_Bytes.ToString(), typeof(Int64)));

        // HostTable types ASN as Int64, while the session and peer tables use Int32 for it.
        HostTable = new DataTable();
        HostTable.Columns.Add(new DataColumn(HostColumn.Host_ID.ToString(), typeof(Int32)));
        HostTable.Columns.Add(new DataColumn(HostColumn.IP.ToString(), typeof(IPAddress)));
        HostTable.Columns.Add(new DataColumn(HostColumn.Flows.ToString(), typeof(Int32)));
        HostTable.Columns.Add(new DataColumn(HostColumn.Frames.ToString(), typeof(Int64)));
        HostTable.Columns.Add(new DataColumn(HostColumn.Open_TCP_Ports.ToString(), typeof(string)));
        HostTable.Columns.Add(new DataColumn(HostColumn.Open_UDP_Ports.ToString(), typeof(string)));
        HostTable.Columns.Add(new DataColumn(HostColumn.Country.ToString(), typeof(string)));
        HostTable.Columns.Add(new DataColumn(HostColumn.ASN.ToString(), typeof(Int64)));
        HostTable.Columns.Add(new DataColumn(HostColumn.AS_Org.ToString(), typeof(string)));
        HostTable.Columns.Add(new DataColumn(HostColumn.Hostname.ToString(), typeof(string)));
        HostTable.Columns.Add(new DataColumn(HostColumn.Alexa_Domain.ToString(), typeof(string)));
        HostTable.Columns.Add(new DataColumn(HostColumn.Umbrella_Domain.ToString(), typeof(string)));
        HostTable.Columns.Add(new DataColumn(HostColumn.First_Seen.ToString(), typeof(DateTime)));
        HostTable.Columns.Add(new DataColumn(HostColumn.Last_Seen.ToString(), typeof(DateTime)));
        HostTable.Columns.Add(new DataColumn(HostColumn.Bytes_Sent.ToString(), typeof(Int64)));
        HostTable.Columns.Add(new DataColumn(HostColumn.Bytes_Received.ToString(), typeof(Int64)));
        HostTable.Columns.Add(new DataColumn(HostColumn.IP_TTL.ToString(), typeof(string)));
        HostTable.Columns.Add(new DataColumn(HostColumn.TCP_WindowSize.ToString(), typeof(string)));
        HostTable.Columns.Add(new DataColumn(HostColumn.OS.ToString(), typeof(string)));
        HostTable.Columns.Add(new DataColumn(HostColumn.DNS_Fails.ToString(), typeof(double)));
        #endregion
        protocolPorts = new Dictionary<ProtocolDetectionMode, Dictionary<string, int>>();

        // Both lists start empty here, and AnalyzeFiles passes them on to RunCaptureInternal.
        captures = new List<IIndexSource>();
        serviceFilters = new List<ConnectionInfo>();
    }

    /// <summary>
    /// When called off the UI thread, the read is marshalled with Invoke. On the UI thread, the
    /// combo value's text is parsed back into the enum, and Normal is returned when parsing fails.
    /// </summary>
    private ProtocolDetectionMode SelectedDetectionMode()
    {
        if (InvokeRequired)
        {
            return (ProtocolDetectionMode)Invoke((Func<ProtocolDetectionMode>)delegate { return GetProtocolMode(); });
        }
        ProtocolDetectionMode pdm;
        if (Enum.TryParse(detectionCombo.SelectedValue.ToString(), out pdm))
        {
            return pdm;
        }
        return ProtocolDetectionMode.Normal;
    }

    /// <summary>
    /// The selected mode is read twice, once for the lookup and once for the index. Null means
    /// there is no port map for that mode, and AnalyzeFiles passes that null on to
    /// RunCaptureInternal.
    /// </summary>
    private Dictionary<string, int> GetProtocolPorts()
    {
        if (protocolPorts.ContainsKey(SelectedDetectionMode()))
        {
            return protocolPorts[SelectedDetectionMode()];
        }
        else
        {
            return null;
        }
    }

    // reads pcap file and loads it into the flow table
    private void LoadPaths(IList<String> paths, bool expandDirectories)
    {
        // With expansion on, the HashSet drops duplicates, and paths that are neither a file nor a
        // directory are silently dropped. For example, ["a.pcap", "dir", "a.pcap"] gives a.pcap
        // once, plus whatever CollectFiles adds from dir.
        if (expandDirectories)
        {
            HashSet<String> files = new HashSet<string>();
            foreach (string path in paths)
            {
                if (File.Exists(path))
                {
                    files.Add(path);
                }
                else if (Directory.Exists(path))
                {
                    CollectFiles(files, path);
                }
            }
            StartAnalysis(files);
        }
        else
        {
            // Without expansion, the list is passed on unchanged, including any duplicates or
            // missing paths.
            StartAnalysis(paths);
        }
    }

    private void StartAnalysis(ICollection<string> paths)
    {
        AnalysisTask task = new AnalysisTask();
        task.Paths = paths;
        task.Owner = this;

        // This check comes before ClearAll, so a second request during a run only shows a message
        // and leaves the current run's tables alone.
        if (jobState == JobState.Running)
        {
            MessageBox.Show(StringTable.Get(-1748540222), StringTable.Get(-1748540394), MessageBoxButtons.OK);
            return;
        }
        // The tables are cleared even when paths is empty. In that case nothing is started and
        // jobState stays as it was.
        ClearAll();
        if (task.Paths.Count > 0)
        {
            // jobState is set to Running on the UI thread before the worker exists, so a second
            // StartAnalysis call made before the thread begins is still refused.
            jobState = JobState.Running;
            // Disable visualization while loading
            payloadSearchItem.Enabled = false;
            selectFlowsMenu.Enabled = false;
            // The worker thread runs task.Run. AnalyzeFiles is given as the callback, and the
            // progress window is shown here, before the filter is parsed.
            task.Callback = new Action<ICollection<string>, CaptureProgressForm, IMembershipSet<FiveTuple>>(AnalyzeFiles);
            task.Source = new CaptureProgressForm(appSettings);
            task.Source.Show();

            flowFilter = null;
            // The filter is skipped when the box is empty or holds the fixed table string.
            // Otherwise it is parsed into a FlowFilter and then checked with IsValidFilter.
            if (filterBox.Text != string.Empty && filterBox.Text != StringTable.Get(-1748540317))
            {
                try
                {
                    FlowSet flowSet = global::FlowFilter.Parse(filterBox.Text);
                    flowFilter = new global::FlowFilter(flowSet);
                    // Check if any validator fails
                    if (!global::FlowFilter.IsValidFilter(filterBox.Text))
                    {
                        throw new Exception(StringTable.Get(-1748540342));
                    }
                }
                catch (Exception ex)
                {
                    // A bad filter does not stop the load: the error is shown, flowFilter is reset
                    // to null, and the thread below still starts, so the run proceeds unfiltered.
                    flowFilter = null;
                    MessageBox.Show(ex.Message + Environment.NewLine + StringTable.Get(-1748539488), StringTable.Get(-1748539508), MessageBoxButtons.OK);
                }
            }

            Thread th = new Thread(new ThreadStart(task.Run));
            th.Start();
        }
    }

    /// <summary>
    /// The limit is 536870912000 bytes (500 × 1024 × 1024 × 1024), and the message builds in 500
    /// between two table strings. A total exactly at the limit passes; one byte more fails.
    /// </summary>
    private bool CheckSizeLimit(long totalBytes, Form window)
    {
        SizeGuard guard = new SizeGuard();
        guard.Window = window;
        if (totalBytes > 536870912000)
        {
            if (guard.Window != null)
            {
                // BeginInvoke queues the close on the window's thread without waiting for it, so
                // the message box below is not held up by that thread.
                guard.Window.BeginInvoke(new Action(guard.CloseWindow));
            }
            MessageBox.Show(StringTable.Get(-1748539419) + (500).ToString() + StringTable.Get(-1748539430));
            return false;
        }
        else
        {
            return true;
        }
    }

    /// <summary>
    /// Ends a run that shows no results, from the worker thread: the menu items disabled at its
    /// start are enabled again, the progress window (when given) is closed, and the job is Idle,
    /// so the next load is taken. A window already gone is passed over, as closing it fails.
    /// </summary>
    private void EndRun(Form window)
    {
        try
        {
            this.Invoke((MethodInvoker)delegate
            {
                payloadSearchItem.Enabled = true;
                selectFlowsMenu.Enabled = true;
                window?.Close();
            });
        }
        catch (Exception) { }
        // This is set outside the try, so the job is freed even when the Invoke fails.
        jobState = JobState.Idle;
    }

    // Business logic to open/read pcap file
    private void AnalyzeFiles(ICollection<string> paths, CaptureProgressForm progressForm, IMembershipSet<FiveTuple> filter)
    {
        // The shared context collects the opened files and their combined size. Each FileItem, the
        // size check and the ConversationReporter read from the same object.
        ExportContext2 context = new ExportContext2();
        context.Exporter = progressForm;
        context.Owner = this;
        context.Files = new List<CaptureFile>();

        context.TotalBytes = 0;
        // Progress lines from CaptureFile.OpenFile go to context.WriteLine.
        context.Progress = new Action<string>(context.WriteLine);
        // Step 0 - Open selected file(s)
        foreach (string path in paths)
        {
            FileItem fileItem = new FileItem();
            fileItem.Context = context;
            fileItem.FileName = path;
            try
            {
                // The file number is the count of files kept so far plus one, so a skipped file
                // does not use up a number. For example, if the first path opens as an empty file,
                // it is not added, and the second path is numbered 1 as well.
                CaptureFile captureFile = CaptureFile.OpenFile(fileItem.FileName, fileItem.Context.Files.Count + 1, fileItem.Context.Progress);
                // A null result or a zero-length file compares as false, so it is neither counted
                // nor added.
                if (captureFile?.GetFile().Length > 0)
                {
                    fileItem.Context.TotalBytes += captureFile.GetFile().Length;
                    fileItem.Context.Files.Add(captureFile);
                    // The recent-files menu is keyed by path, so a path already in the menu is not
                    // added again. The add itself is marshalled to the UI thread with Invoke.
                    if (!recentFilesMenu.DropDownItems.ContainsKey(fileItem.FileName))
                    {
                        Invoke(new Action(fileItem.AddMenuItem));
                    }
                }
            }
            catch (UnauthorizedAccessException ex1)
            {
                MessageBox.Show(StringTable.Get(-1748539615) + fileItem.FileName + StringTable.Get(-1748539589) + ex1.Message);
            }
            catch (FileNotFoundException fe1)
            {
                MessageBox.Show(fe1.Message, StringTable.Get(-1748539647));
            }
            catch (InvalidDataException)
            {
                // For invalid data, the user is asked whether to import the file instead. On Yes,
                // ImportFile runs on the UI thread, and the loop goes on to the next path.
                if (MessageBox.Show(fileItem.FileName + StringTable.Get(-1748539622), StringTable.Get(-1748539722), MessageBoxButtons.YesNo) == DialogResult.Yes)
                {
                    this.Invoke(new Action(fileItem.ImportFile));
                }
            }
            catch (WebException ex2)
            {
                MessageBox.Show(StringTable.Get(-1748539763) + fileItem.FileName + StringTable.Get(-1748539589) + ex2.Message);
            }
            // The check runs after every path, including ones that failed to open, and tests the
            // running total. For example, files of 300 and 250 GiB pass after the first (300 GiB)
            // and fail after the second (550 GiB), so the run stops before any file-list rows are
            // added.
            if (!this.CheckSizeLimit(fileItem.Context.TotalBytes, fileItem.Context.Exporter))
            {
                // Returning here skips the summary and analysis steps; CheckSizeLimit has closed
                // the progress window.
                this.EndRun(null);
                return;
            }
        }
        // Step 1 - Create Packet Summary

        foreach (CaptureFile captureFile in context.Files)
        {
            // File-list rows are added only after every path has passed the size check.
            this.AddFileItems(captureFile);
        }

        if (context.Files.Count > 0)
        {
            ConversationReporter reporter = new ConversationReporter();
            reporter.Context = context;
            // The analyzer gets the kept files, the filter passed in by the caller, the aggregate
            // checkbox state and the duplicate-frame setting.
            reporter.Conversations = new FlowAnalyzer(reporter.Context.Files, filter, aggregateCheck.Checked, appSettings.DetectDuplicateFrames);

            try
            {
                // A flow limit of 0 in limitInput is sent as -1; any positive value is sent as is,
                // so 1000 stays 1000. The host statistics and trackers come back through out
                // parameters, and the host and services tab settings are passed alongside them.
                List<IFlowListener> flows = reporter.Context.Exporter.RunCaptureInternal(reporter.Conversations, serviceFilters, captures, ShowAllBox.Checked, appSettings.ShowEmptyFlows, this.GetProtocolPorts(), out IEnumerable<HostStatistics> hostStatistics, appSettings.EnableHostsTab, out ICollection<FlowRoundTripTracker> trackers, appSettings.EnableServicesTab, appSettings.GetTcpTimeout(), appSettings.GetTimeout(), limitInput.Value > 0 ? (long)limitInput.Value : -1);

                // An empty result puts the job back to Idle without showing anything; the progress
                // window is closed by RunCaptureInternal, as after a run with results.
                if (flows == null || flows.Count == 0)
                {
                    this.EndRun(null);
                }
                else
                {
                    // Hosts are sorted by IpAddressComparer. Add throws if two host statistics
                    // share an address, so the returned hosts must have distinct addresses.
                    SortedDictionary<IPAddress, HostStatistics> hostsByAddress = new SortedDictionary<IPAddress, HostStatistics>(new IpAddressComparer());
                    foreach (HostStatistics host in hostStatistics)
                    {
                        hostsByAddress.Add(host.GetAddress(), host);
                    }

                    // Trackers are keyed by their flow key and ordered by EndPointKey's default
                    // comparer. A repeated key would make Add throw.
                    SortedDictionary<EndPointKey, FlowRoundTripTracker> trackersByKey = new SortedDictionary<EndPointKey, FlowRoundTripTracker>();
                    foreach (FlowRoundTripTracker tracker in trackers)
                    {
                        trackersByKey.Add(tracker.GetFlowKey(), tracker);
                    }
                    // The analyzer supplies the time span, address tags and DNS error shares that
                    // PopulateTables receives along with the two sorted maps.
                    this.PopulateTables(flows, reporter.Conversations.GetEarliestStartTime(), reporter.Conversations.GetLatestEndTime(), reporter.Conversations.GetAddressTags(), hostsByAddress, trackersByKey, reporter.Conversations.GetDnsErrorShares());

                    // The duplicate report is shown only when detection was on and at least one
                    // duplicate file was found. It runs on the UI thread.
                    if (appSettings.DetectDuplicateFrames && reporter.Conversations.GetDuplicateFiles().Count > 0)
                    {
                        this.Invoke(new Action(reporter.ShowReport));
                    }
                }
            }
            catch (ProcessingException pe)
            {
                MessageBox.Show(pe.Message, StringTable.Get(-1748539677));
                this.EndRun(context.Exporter);
            }
            catch (FileNotFoundException fe2)
            {
                MessageBox.Show(fe2.Message, StringTable.Get(-1748539647), MessageBoxButtons.OK);
                this.EndRun(context.Exporter);
            }
            catch (ErrorCodeException ece)
            {
                MessageBox.Show(ece.Message, StringTable.Get(-1748539656), MessageBoxButtons.OK);
                this.EndRun(context.Exporter);
            }
            catch (AggregateException ae)
            {
                // Only an AggregateException wrapping an ErrorCodeException is handled here. With
                // no detail, just the message is shown; with a detail, a table prefix, the detail,
                // a line break and the message are shown. Any other inner exception is rethrown
                // with throw, which keeps the stack trace and skips EndRun.
                ErrorCodeException inner = ae.InnerException as ErrorCodeException;
                if (inner != null)
                {
                    if (string.IsNullOrEmpty(inner.GetDetail()))
                    {
                        MessageBox.Show(inner.Message, StringTable.Get(-1748539656), MessageBoxButtons.OK);
                    }
                    else
                    {
                        MessageBox.Show(StringTable.Get(-1748539684) + inner.GetDetail() + Environment.NewLine + inner.Message, StringTable.Get(-1748539656), MessageBoxButtons.OK);
                    }
                    this.EndRun(context.Exporter);
                }
                else
                {
                    throw;
                }
            }
        }
        else
        {
            // No file could be kept, so the progress window is closed directly. Any failure from
            // that is ignored, and EndRun then re-enables the menu items.
            try
            {
                jobState = JobState.Idle;
                // Stop progress bar
                this.Invoke(new MethodInvoker(context.Exporter.Close));
            }
            catch (Exception) { }
            this.EndRun(null);
        }
    }

    /// <summary>
    /// A file gets one list row for each distinct pair of byte order and link type among its
    /// interfaces. For example, three little-endian interfaces with the same link type give one
    /// row, and adding one big-endian interface gives a second row.
    /// </summary>
    private void AddFileItems(CaptureFile captureFile)
    {
        HashSet<string> seen = new HashSet<string>();
        foreach (ICaptureInterface item in captureFile.GetInterfaces())
        {
            if (!seen.Contains(item.IsLittleEndian.ToString() + item.GetDataLinkType().ToString()))
            {
                FileListEntry entry = new FileListEntry();
                entry.Owner = this;

                seen.Add(item.IsLittleEndian.ToString() + item.GetDataLinkType().ToString());
                string extendedText = StringTable.Get(-1748539858);
                // The byte-order column shows one of two table strings, chosen by IsLittleEndian.
                if (item.IsLittleEndian) extendedText = StringTable.Get(-1748539841);

                string linkType = item.GetDataLinkType().ToString();
                // When the link type name starts with the table prefix, its first 11 characters
                // are removed.
                if (linkType.StartsWith(StringTable.Get(-1748539893))) linkType = linkType.Substring(11);

                string hash = string.Empty;
                // The content hash is computed only when limitInput is 0; with a flow limit set,
                // the hash column is empty.
                if (limitInput.Value == 0) hash = captureFile.GetContentHash();

                entry.Item = new ListViewItem(new string[] { captureFile.GetFileNumber().ToString(), captureFile.GetFile().Name, captureFile.GetFile().Length.ToString(StringTable.Get(-1748540062), numberFormat), hash, linkType, extendedText, captureFile.GetFile().FullName });

                // The full path is kept in the Tag and in the tooltip, and it is also the last
                // column.
                entry.Item.Tag = captureFile.GetFile().FullName;
                entry.Item.ToolTipText = captureFile.GetFile().FullName;

                // Rows are added through Invoke when called off the UI thread, and directly
                // otherwise.
                if (SummaryList.InvokeRequired)
                {
                    SummaryList.Invoke(new Action(entry.AddItem));
                }
                else
                {
                    SummaryList.Items.Add(entry.Item);
                }
            }
        }
    }

    /// <summary>
    /// The first loop finds the earliest start and the latest end. For an empty list, MaxValue and
    /// MinValue are passed on unchanged.
    /// </summary>
    private void BuildHostReports(List<IFlowListener> flows)
    {
        DateTime firstSeen = DateTime.MaxValue;
        DateTime lastSeen = DateTime.MinValue;
        foreach (IFlowListener flow in flows)
        {
            if (((IFlow)flow).GetStartTime() < firstSeen)
                firstSeen = ((IFlow)flow).GetStartTime();
            if (flow.GetEndTime() > lastSeen)
                lastSeen = flow.GetEndTime();
        }

        SortedDictionary<IPAddress, HostStatistics> hostsByAddress = new SortedDictionary<IPAddress, HostStatistics>(new IpAddressComparer());

        // Each flow is recorded once under each of its two endpoint addresses. For example, flows
        // A↔B and A↔C give three hosts, with A recording two flows. A flow whose two endpoints
        // share one address is recorded twice on that host.
        foreach (IFlowListener item in flows)
        {
            if (hostsByAddress.Keys.Contains(item.FiveTuple.EndPointSmall.Address))
            {
                hostsByAddress[item.FiveTuple.EndPointSmall.Address].RecordFlow(item);
            }
            else
            {
                HostStatistics host = new HostStatistics(item.FiveTuple.EndPointSmall.Address);
                host.RecordFlow(item);
                hostsByAddress.Add(item.FiveTuple.EndPointSmall.Address, host);
            }

            if (hostsByAddress.Keys.Contains(item.FiveTuple.EndPointBig.Address))
            {
                hostsByAddress[item.FiveTuple.EndPointBig.Address].RecordFlow(item);
            }
            else
            {
                HostStatistics host = new HostStatistics(item.FiveTuple.EndPointBig.Address);
                host.RecordFlow(item);
                hostsByAddress.Add(item.FiveTuple.EndPointBig.Address, host);
            }
        }

        // The FlowTable regroups the given flows, and TakeFlows returns the trackers that are
        // keyed below.
        FlowTable flowTable = new FlowTable(appSettings.ShowEmptyFlows, null);

        foreach (IFlowListener flow in flows)
        {
            flowTable.AddFlow(flow);
        }

        SortedDictionary<EndPointKey, FlowRoundTripTracker> trackersByKey = new SortedDictionary<EndPointKey, FlowRoundTripTracker>();
        foreach (FlowRoundTripTracker tracker in flowTable.TakeFlows())
        {
            trackersByKey.Add(tracker.GetFlowKey(), tracker);
        }

        // Unlike the AnalyzeFiles path, no address tags or DNS error shares are available here, so
        // empty dictionaries are passed.
        this.PopulateTables(flows, firstSeen, lastSeen, new Dictionary<IPAddress, HashSet<string>>(), hostsByAddress, trackersByKey, new Dictionary<IPAddress, double>());
    }
}
