/*
 * Fills the three data tables behind the flow, conversation and host grids from analysis results,
 * then handles selection, copying, drag and drop, capture export and filter menus for those grids.
 * PopulateTables sorts the sessions and builds rows whose integer IDs are indexes into the
 * Sessions, Peers and Hosts lists. GetSelectedRowIds, GetSelectedFlows and SelectMatchingRows read
 * that ID back from a row's first cell. The shared jobState field gates OnGridSelectionChanged:
 * Loading clears new selections, Selecting suppresses detail loading while SelectRows marks rows,
 * and other states reset the preview and may start a background detail load. Selected rows can be
 * turned into a capture file, written either to a chosen path or to a temporary one for dragging
 * out of the window.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using FlowUtils;
using PacketParser.Packets;

public sealed partial class MainForm : Form
{
    /// <summary>
    /// Form-touching steps (BeginWait, ApplyLayout) are marshalled with Invoke, so this method can
    /// run on a worker thread. Order matters: Sessions is sorted before any flow row is built,
    /// because each row's ID is its index in the sorted list and later lookups use Sessions[id].
    /// Hosts and Peers take the dictionaries' sorted value order, so their indexes line up with the
    /// HostTable and PeerTable IDs in the same way.
    /// </summary>
    private void PopulateTables(List<IFlowListener> sessions, DateTime firstFrameTime, DateTime lastFrameTime, Dictionary<IPAddress, HashSet<string>> tagsByAddress, SortedDictionary<IPAddress, HostStatistics> hostsByAddress, SortedDictionary<EndPointKey, FlowRoundTripTracker> conversationsByKey, Dictionary<IPAddress, double> confidenceByAddress)
    {
        FilterEvaluator evaluator = new FilterEvaluator();
        evaluator.Owner = this;
        this.Invoke(new Action(evaluator.BeginWait));
        // The comparison delegate is created once and cached in a static field; later calls reuse
        // it.
        Comparison<IFlow> comparison = ComparerHolder.SharedComparison ?? (ComparerHolder.SharedComparison = new Comparison<IFlow>(ComparerHolder.Instance.CompareFlows));
        Sessions = sessions;
        Sessions.Sort((Comparison<IFlowListener>)comparison);
        Hosts = new List<HostStatistics>(hostsByAddress.Values);
        Peers = new List<FlowRoundTripTracker>(conversationsByKey.Values);
        // When the tag map is empty this whole block is skipped, including the DNS error shares
        // from confidenceByAddress.
        if (tagsByAddress.Count > 0)
        {
            foreach (HostStatistics host in Hosts)
            {
                if (tagsByAddress.ContainsKey(host.GetAddress()))
                {
                    host.SetApplicationTags(tagsByAddress[host.GetAddress()]);
                }
                if (confidenceByAddress.ContainsKey(host.GetAddress()))
                {
                    host.SetDnsErrorShare(confidenceByAddress[host.GetAddress()]);
                }
            }
            foreach (FlowRoundTripTracker conversation in Peers)
            {
                // A conversation key's end point is its server side (AddServiceRow writes it as
                // Server_IP), so tags follow the server address.
                IPAddress serverAddress = conversation.GetFlowKey().GetEndPoint().Address;
                if (tagsByAddress.ContainsKey(serverAddress))
                {
                    conversation.SetLabels(tagsByAddress[serverAddress]);
                }
            }
        }

        // Read once, so every host row formats its port lists with the same setting.
        bool showAll = ShowAllBox.Checked;
        HostTable.Rows.Clear();
        for (int i = 0; i < Hosts.Count; i++)
        {
            AddHostRow(HostTable, Hosts[i], i, showAll);
        }
        // Initialize runs only after all host rows exist; the evaluator's host matcher becomes the
        // view's row filter.
        HostView.Initialize(HostTable, HostGrid, new FilteredGridControl.RowMatcher(evaluator.MatchesAnyFlow), StringTable.GetString(-1748539879));

        PeerTable.Rows.Clear();
        for (int i = 0; i < Peers.Count; i++)
        {
            AddServiceRow(PeerTable, Peers[i], i, hostsByAddress);
        }
        PeerView.Initialize(PeerTable, PeerGrid, new FilteredGridControl.RowMatcher(evaluator.MatchesAnyConversation), StringTable.GetString(-1748539796));

        // evaluator.Options doubles as the timeline bitmap passed to every flow row; null means no
        // Gantt cell is drawn.
        evaluator.Options = null;
        if (appSettings.ShowGanttChart)
        {
            evaluator.Options = new TimelineBitmap(firstFrameTime, lastFrameTime, Sessions.Count);
        }
        // A bitmap is dropped only when it is both narrower than 16 and shorter than 2. For
        // example, width 10 and height 1 gives null, while width 10 and height 5 is kept.
        if (evaluator.Options != null && evaluator.Options.Width() < 16 && evaluator.Options.Height() < 2)
        {
            evaluator.Options = null;
        }

        SessionTable.Rows.Clear();
        for (int i = 0; i < Sessions.Count; i++)
        {
            AddFlowRow(SessionTable, (IFlow)Sessions[i], i, evaluator.Options, hostsByAddress);
        }
        // Switched to the single-flow matcher before ApplyLayout runs on the UI thread.
        evaluator.Mode = new FilteredGridControl.RowMatcher(evaluator.MatchesFlow);
        this.Invoke(new Action(evaluator.ApplyLayout));
    }

    /// <summary>
    /// Builds one conversation row, where id is the index in Peers. Columns that are not assigned
    /// stay DBNull, which is how an absent period, protocol or iRTT shows as empty.
    /// </summary>
    private DataRow AddServiceRow(DataTable table, FlowRoundTripTracker conversation, int id, SortedDictionary<IPAddress, HostStatistics> hostsByAddress)
    {
        DataRow row = table.NewRow();
        // Every cell is read under the tracker's lock, so the row reflects one state of the
        // tracker relative to any other code locking the same object.
        lock (conversation)
        {
            row[ServiceColumn.Service_ID.ToString()] = id;
            row[ServiceColumn.Client_IP.ToString()] = conversation.GetFlowKey().GetAddress();
            row[ServiceColumn.Server_IP.ToString()] = conversation.GetFlowKey().GetEndPoint().Address;
            row[ServiceColumn.Server_Port.ToString()] = conversation.GetFlowKey().GetEndPoint().Port;
            row[ServiceColumn.Transport.ToString()] = conversation.GetFlowKey().GetProtocol();
            row[ServiceColumn.Flows.ToString()] = conversation.GetFlows().Count;
            row[ServiceColumn.Total_Duration.ToString()] = conversation.GetDuration();
            if (appSettings.CalculateRegularity)
            {
                TimeSpan period;
                // Period is written only for a positive periodicity; at zero or below, the out
                // value is not shown.
                double periodicity = conversation.EstimatePeriodicity(true, out period);
                row[ServiceColumn.Periodicity.ToString()] = periodicity;
                if (periodicity > 0d)
                {
                    row[ServiceColumn.Period.ToString()] = period;
                }
            }
            row[ServiceColumn.AS_Org.ToString()] = StringTable.GetString(-1748539778);
            IPAddress serverAddress = conversation.GetFlowKey().GetEndPoint().Address;
            // Name columns come from the server host's statistics; with no host entry, the
            // Hostname and Alexa_Domain cells are set to empty strings.
            if (hostsByAddress.ContainsKey(serverAddress))
            {
                HostStatistics server = hostsByAddress[serverAddress];
                row[ServiceColumn.Hostname.ToString()] = string.Join(StringTable.GetString(-1748537597), server.GetApplicationTags().ToArray());
                row[ServiceColumn.Alexa_Domain.ToString()] = server.GetApplicationTagSummary();
                row[ServiceColumn.Umbrella_Domain.ToString()] = server.GetApplicationTagLabel();
            }
            else
            {
                row[ServiceColumn.Hostname.ToString()] = string.Empty;
                row[ServiceColumn.Alexa_Domain.ToString()] = string.Empty;
            }
            Tuple<string, double> protocolGuess = conversation.GetProtocolGuess();
            // Only guesses scoring below 9.9 are shown, so a lower Item2 means a stronger match
            // here.
            if (protocolGuess != null && protocolGuess.Item2 < 9.9)
            {
                row[ServiceColumn.Protocol.ToString()] = protocolGuess.Item1;
            }
            row[ServiceColumn.Client_Payload_Bytes.ToString()] = conversation.GetClientBytes();
            row[ServiceColumn.Server_Payload_Bytes.ToString()] = conversation.GetServerBytes();
            // A zero or negative initial RTT is treated as not measured and leaves the cell empty.
            if (conversation.GetInitialRttAverage() > TimeSpan.Zero)
            {
                row[ServiceColumn.iRTT_ms.ToString()] = conversation.GetInitialRttAverage().TotalMilliseconds;
            }
        }
        table.Rows.Add(row);
        return row;
    }

    /// <summary>
    /// Builds one host row, where id is the index in Hosts; showAll is passed to both port-list
    /// formatters.
    /// </summary>
    private DataRow AddHostRow(DataTable table, HostStatistics host, int id, bool showAll)
    {
        DataRow row = table.NewRow();
        // Cells are read under the host's lock so the row reflects one state of the host object.
        lock (host)
        {
            row[HostColumn.Host_ID.ToString()] = id;
            row[HostColumn.IP.ToString()] = host.GetAddress();
            row[HostColumn.Flows.ToString()] = host.GetFlows().Count;
            row[HostColumn.Frames.ToString()] = host.GetFrameCount();
            row[HostColumn.Open_TCP_Ports.ToString()] = host.FormatPortList(IPv4Packet.RFC1700Protocols.TCP, showAll);
            row[HostColumn.Open_UDP_Ports.ToString()] = host.FormatPortList(IPv4Packet.RFC1700Protocols.UDP, showAll);
            row[HostColumn.AS_Org.ToString()] = StringTable.GetString(-1748539778);
            row[HostColumn.Country.ToString()] = host.GetLabel();
            row[HostColumn.IP_TTL.ToString()] = host.FormatHopLimits();
            row[HostColumn.TCP_WindowSize.ToString()] = host.FormatWindowSizes();
            row[HostColumn.Bytes_Sent.ToString()] = host.GetBytesOut();
            row[HostColumn.Bytes_Received.ToString()] = host.GetBytesIn();
            row[HostColumn.First_Seen.ToString()] = host.GetFirstSeen();
            row[HostColumn.Last_Seen.ToString()] = host.GetLastSeen();
            row[HostColumn.OS.ToString()] = host.GetAnnotation();
            row[HostColumn.Hostname.ToString()] = string.Join(StringTable.GetString(-1748537597), host.GetApplicationTags().ToArray());
            row[HostColumn.Alexa_Domain.ToString()] = host.GetApplicationTagSummary();
            row[HostColumn.Umbrella_Domain.ToString()] = host.GetApplicationTagLabel();
            row[HostColumn.DNS_Fails.ToString()] = host.GetDnsErrorShare();
        }
        table.Rows.Add(row);
        return row;
    }

    /// <summary>
    /// Builds one flow row, where id is the index in the sorted Sessions list; timeline may be
    /// null.
    /// </summary>
    private DataRow AddFlowRow(DataTable table, IFlow flow, int id, TimelineBitmap timeline, SortedDictionary<IPAddress, HostStatistics> hostsByAddress)
    {
        // Client and server are chosen from the initiating end point. Without one, the
        // five-tuple's small end point is taken as the client; otherwise the server is whichever
        // end point does not equal the initiator.
        IPEndPoint client = flow.InitiatingEndPoint;
        IPEndPoint server;
        if (client == null)
        {
            client = flow.FiveTuple.EndPointSmall;
            server = flow.FiveTuple.EndPointBig;
        }
        else if (flow.FiveTuple.EndPointSmall.Equals(client))
        {
            server = flow.FiveTuple.EndPointBig;
        }
        else
        {
            server = flow.FiveTuple.EndPointSmall;
        }

        DataRow row = table.NewRow();
        string protocol = null;
        string subProtocol = null;
        double certainty = 0d;
        StringBuilder fileIds = new StringBuilder();
        // Only ConversationFlow instances carry a protocol guess and file ranges; other flows get
        // a null protocol, certainty 0 and an empty file list.
        ConversationFlow conversationFlow = flow as ConversationFlow;
        if (conversationFlow != null)
        {
            Tuple<string, double> guess = conversationFlow.GetFrameSink().GetBestMatch();
            if (guess != null && guess.Item2 < 9.9)
            {
                // For TCP flows the guess also needs either a SYN flag or a score below 6.7; other
                // transports only need a score below 9.9. For example, a TCP flow without SYN
                // scoring 7.5 gets no protocol, while a UDP flow scoring 7.5 does.
                if (flow.FiveTuple.Protocol != IPv4Packet.RFC1700Protocols.TCP || flow.Flags.Synchronize || guess.Item2 < 6.7)
                {
                    protocol = guess.Item1;
                    // Certainty is derived from how far the score sits below the 9.9 ceiling.
                    certainty = GeneralUtils.GetPercentageRemaining(guess.Item2, 9.9);
                }
            }
            // Guesses containing the marker string are split at the first comma. The part before
            // it becomes the protocol; the part after it becomes subProtocol only when the score
            // is below 6.7. For example, "A, B" at 5.0 gives "A" and "B", while at 7.0 on a
            // non-TCP flow it gives only "A".
            if (protocol != null && protocol.Contains(StringTable.GetString(-1748539813)))
            {
                int commaIndex = protocol.IndexOf(',');
                if (guess.Item2 < 6.7)
                {
                    subProtocol = protocol.Substring(commaIndex + 1).Trim();
                }
                protocol = protocol.Substring(0, commaIndex).Trim();
            }
            // One separator plus a file number is appended for each capture file that holds part
            // of this flow.
            foreach (CaptureFile file in conversationFlow.GetFileRanges().Keys)
            {
                fileIds.Append(StringTable.GetString(-1748537597) + file.GetFileNumber().ToString());
            }
            // Drops the first two characters so the list does not begin with the separator written
            // before the first number.
            if (fileIds.Length > 1)
            {
                fileIds.Remove(0, 2);
            }
        }

        row[FlowColumn.Flow_ID.ToString()] = id;
        row[FlowColumn.Client_IP.ToString()] = client.Address;
        row[FlowColumn.Client_Port.ToString()] = client.Port;
        row[FlowColumn.Server_IP.ToString()] = server.Address;
        row[FlowColumn.Server_Port.ToString()] = server.Port;
        row[FlowColumn.Transport.ToString()] = flow.FiveTuple.Protocol;
        row[FlowColumn.AS_Org.ToString()] = StringTable.GetString(-1748539778);
        if (hostsByAddress.ContainsKey(server.Address))
        {
            HostStatistics serverHost = hostsByAddress[server.Address];
            row[FlowColumn.Hostname.ToString()] = string.Join(StringTable.GetString(-1748537597), serverHost.GetApplicationTags().ToArray());
            row[FlowColumn.Alexa_Domain.ToString()] = serverHost.GetApplicationTagSummary();
            row[FlowColumn.Umbrella_Domain.ToString()] = serverHost.GetApplicationTagLabel();
        }
        row[FlowColumn.Start.ToString()] = flow.GetStartTime();
        row[FlowColumn.End.ToString()] = flow.GetEndTime();
        row[FlowColumn.Duration.ToString()] = flow.Duration;
        row[FlowColumn.Frames.ToString()] = flow.GetFrameCount();
        row[FlowColumn.Payload_Bytes.ToString()] = flow.ApplicationLayerDataBytes;
        row[FlowColumn.PCR.ToString()] = flow.ProducerConsumerRatio;
        // TCP flags are filled in only for TCP; other transports leave the cell empty.
        if (flow.FiveTuple.Protocol == IPv4Packet.RFC1700Protocols.TCP)
        {
            row[FlowColumn.TCP_Flags.ToString()] = flow.Flags.ToString();
        }
        row[FlowColumn.Protocol.ToString()] = protocol;
        row[FlowColumn.Sub_Proto.ToString()] = subProtocol;
        row[FlowColumn.Protocol_Certainty.ToString()] = certainty;
        if (flow.InitialRoundTripTime > TimeSpan.Zero)
        {
            row[FlowColumn.iRTT_ms.ToString()] = flow.InitialRoundTripTime.TotalMilliseconds;
        }
        row[FlowColumn.File_ID.ToString()] = fileIds.ToString();
        // With no timeline, the Gantt cell stays empty.
        if (timeline != null)
        {
            row[FlowColumn.Gantt_Chart.ToString()] = timeline.RenderFlow(flow, true);
        }
        table.Rows.Add(row);
        return row;
    }

    private void OnCollectGarbageClick(object sender, EventArgs e)
    {
        // Forces a full garbage collection when the menu item is clicked.
        GC.Collect();
    }

    /// <summary>
    /// Copies the active grid's selected rows as tab-separated lines, in SelectedRows order. Every
    /// cell of the underlying DataRow is included, hidden columns too, and DBNull cells become
    /// empty text.
    /// </summary>
    private void OnCopyRowsClick(object sender, EventArgs e)
    {
        StringBuilder text = new StringBuilder();
        foreach (object selected in GetActiveView().GetGrid().SelectedRows)
        {
            DataRowView rowView = (DataRowView)((DataGridViewRow)selected).DataBoundItem;
            for (int i = 0; i < rowView.Row.ItemArray.Length; i++)
            {
                if (i > 0)
                {
                    text.Append('\t');
                }
                text.Append(rowView.Row.ItemArray[i].ToString());
            }
            text.Append(Environment.NewLine);
        }
        // Guarded because Clipboard.SetText rejects an empty string.
        if (text.Length > 0)
        {
            Clipboard.SetText(text.ToString());
        }
    }

    private static CaptureFile CreateCaptureFromGrid(DataGridView grid, IEnumerable<IFlowListener> flows, string path)
    {
        ExportContext context = new ExportContext();
        context.Grid = grid;
        // With nothing selected, no file is created and null is returned. An access failure while
        // writing a temporary file (no path given) also returns null; one at the user's path is
        // thrown to the caller.
        if (context.Grid.SelectedRows.Count > 0)
        {
            // The row count and selection key are stored so HasSelectionChanged can compare them
            // later; OpenFromFlows receives that check as a delegate while it writes.
            context.RowCount = context.Grid.SelectedRows.Count;
            context.SelectionKey = GridHelper.GetSelectionKey(context.Grid.SelectedRows);
            Func<bool> selectionChanged = new Func<bool>(context.HasSelectionChanged);
            try
            {
                return CaptureFile.OpenFromFlows(flows, path, selectionChanged);
            }
            catch (UnauthorizedAccessException) when (path == null)
            {
                return null;
            }
        }
        return null;
    }

    private CaptureFile CreateCaptureFromSelection(string path)
    {
        int flowCount;
        return CreateCaptureFromSelection(path, out flowCount);
    }

    /// <summary>
    /// The first grid with a selection decides which grid's selection key is used, checked in the
    /// order sessions, hosts, peers. GetSelectedFlows gathers from all three grids, so the other
    /// grids' selections are added as well. flowCount is 0 and null is returned when nothing is
    /// selected.
    /// </summary>
    private CaptureFile CreateCaptureFromSelection(string path, out int flowCount)
    {
        if (SessionGrid.SelectedRows.Count > 0)
        {
            IEnumerable<IFlowListener> flows = GetSelectedFlows();
            // Count() walks the flows here, and they are walked again when the capture is written;
            // GetSelectedFlows returns a List, so both passes see the same flows.
            flowCount = flows.Count();
            return CreateCaptureFromGrid(SessionGrid, flows, path);
        }
        if (HostGrid.SelectedRows.Count > 0)
        {
            IEnumerable<IFlowListener> flows = GetSelectedFlows();
            flowCount = flows.Count();
            return CreateCaptureFromGrid(HostGrid, flows, path);
        }
        if (PeerGrid.SelectedRows.Count > 0)
        {
            IEnumerable<IFlowListener> flows = GetSelectedFlows();
            flowCount = flows.Count();
            return CreateCaptureFromGrid(PeerGrid, flows, path);
        }
        flowCount = 0;
        return null;
    }

    /// <summary>
    /// Reads each selected row's first cell as an int. That cell must hold the ID written by the
    /// Add*Row methods, which stays the list index even after the grid is sorted or filtered.
    /// </summary>
    private IEnumerable<int> GetSelectedRowIds(DataGridView grid)
    {
        return grid.SelectedRows.Cast<DataGridViewRow>().Select(row => (int)((DataRowView)row.DataBoundItem).Row.ItemArray[0]);
    }

    /// <summary>
    /// Combines sessions picked by ID with all flows of each selected conversation and host. A flow
    /// reachable by more than one route is added once per route, so the list can hold duplicates.
    /// </summary>
    private IEnumerable<IFlowListener> GetSelectedFlows()
    {
        List<IFlowListener> flows = new List<IFlowListener>();
        foreach (int id in GetSelectedRowIds(SessionGrid))
        {
            flows.Add(Sessions[id]);
        }
        foreach (int id in GetSelectedRowIds(PeerGrid))
        {
            flows.AddRange(Peers[id].GetFlows());
        }
        foreach (int id in GetSelectedRowIds(HostGrid))
        {
            flows.AddRange(Hosts[id].GetFlows());
        }
        return flows;
    }

    /// <summary>
    /// A single click stores a drag-threshold rectangle of the system drag size, centred on the
    /// pointer. Any other click count clears it, so a double-click never starts a drag.
    /// </summary>
    private void OnDragSourceMouseDown(object sender, MouseEventArgs e)
    {
        if (e.Clicks == 1)
        {
            Size dragSize = SystemInformation.DragSize;
            DragBounds = new Rectangle(new Point(e.X - dragSize.Width / 2, e.Y - dragSize.Height / 2), dragSize);
            return;
        }
        DragBounds = Rectangle.Empty;
    }

    private void OnDragSourceMouseMove(object sender, MouseEventArgs e)
    {
        // A drag starts only while the left button is held after a single-click press, once the
        // pointer leaves the threshold rectangle.
        if (e.Button == MouseButtons.Left && DragBounds != Rectangle.Empty && !DragBounds.Contains(e.X, e.Y))
        {
            // Capture sources are tried in this order: a PictureBox sender with a capture tag,
            // then the preview box's capture, then a new temporary capture built from the current
            // selection with a null path.
            CaptureFile capture = null;
            if (sender is PictureBox && (sender as PictureBox).Tag is CaptureFile)
            {
                capture = (sender as PictureBox).Tag as CaptureFile;
            }
            else if (previewBox.Tag != null && previewBox.Tag is CaptureFile)
            {
                capture = (CaptureFile)previewBox.Tag;
            }
            else
            {
                capture = CreateCaptureFromSelection((string)null);
            }
            if (capture != null)
            {
                DataObject data = new DataObject(DataFormats.FileDrop, new string[] { capture.GetFile().FullName });
                this.DoDragDrop(data, DragDropEffects.Copy);
                // Cleared after the drop so the same press cannot start a second drag. If no
                // capture is available, the rectangle stays set and later moves try again.
                DragBounds = Rectangle.Empty;
            }
        }
    }

    /// <summary>
    /// Selection-change handler shared by the three grids; it acts only on the UI thread and only
    /// when the sender is a DataGridView.
    /// </summary>
    private void OnGridSelectionChanged(object sender, EventArgs e)
    {
        DetailLoader loader = new DetailLoader();
        loader.Owner = this;
        if (sender is DataGridView && !SessionGrid.InvokeRequired)
        {
            loader.Grid = sender as DataGridView;
            // While a load is running, any new selection is cleared at once.
            if (jobState == JobState.Loading)
            {
                loader.Grid.ClearSelection();
                return;
            }
            // During Selecting nothing is reset, which lets SelectRows mark many rows without
            // reloading details for each one.
            if (jobState != JobState.Loading && jobState != JobState.Selecting)
            {
                previewBox.Tag = null;
                LogBox.Clear();
                previewBox.Image = ImageResources.GetNoCaptureImage();
                hintToolTip.SetToolTip(previewBox, string.Empty);
                previewBox.Update();
                // Details load only when a job has run, rows are selected and the selected-only
                // option is on; otherwise the cursor returns to default and the preview stays
                // cleared.
                if (jobState != JobState.None && loader.Grid.SelectedRows.Count > 0 && SelectedOnlyBox.Checked)
                {
                    previewBox.Cursor = Cursors.AppStarting;
                    LogBox.AppendText(StringTable.GetString(-1748534877));
                    // The other two grids are cleared because GetSelectedFlows reads all three;
                    // this limits the loaded details to this grid's selection.
                    if (loader.Grid == SessionGrid)
                    {
                        PeerGrid.ClearSelection();
                        HostGrid.ClearSelection();
                    }
                    else if (loader.Grid == PeerGrid)
                    {
                        SessionGrid.ClearSelection();
                        HostGrid.ClearSelection();
                    }
                    else if (loader.Grid == HostGrid)
                    {
                        SessionGrid.ClearSelection();
                        PeerGrid.ClearSelection();
                    }
                    // The key is taken before the background task starts so the loader can tell
                    // whether the selection later changed.
                    loader.Key = GridHelper.GetSelectionKey(loader.Grid.SelectedRows);
                    Task.Factory.StartNew(new Action(loader.LoadDetails));
                    return;
                }
                previewBox.Cursor = Cursors.Default;
            }
        }
    }

    public void OnPreviewRightClick(object sender, MouseEventArgs e)
    {
        if (e.Button == MouseButtons.Right)
        {
            Control control;
            if (sender is Control)
            {
                control = sender as Control;
            }
            else
            {
                control = previewBox;
            }
            // The menu's tag is set only when the control holds a capture; otherwise it keeps
            // whatever tag it already had.
            if (control.Tag != null && control.Tag is CaptureFile)
            {
                GridMenu.Tag = control.Tag;
            }
            GridMenu.Show(control, e.X, e.Y);
        }
    }

    private void OnOpenFilesClick(object sender, EventArgs e)
    {
        if (OpenDialog.ShowDialog() == DialogResult.OK)
        {
            StartAnalysis((ICollection<string>)OpenDialog.FileNames);
        }
    }

    /// <summary>
    /// Resets the form's state first, then clears the capture file cache.
    /// </summary>
    private void OnClearAllClick(object sender, EventArgs e)
    {
        ClearAll();
        CaptureFile.ClearCache();
    }

    /// <summary>
    /// Resets all three grids with their tables, ID sets and filter exclusions, restores the tab
    /// titles, and ends with jobState Ready and the default cursor.
    /// </summary>
    private void ClearAll()
    {
        MarkedIds.Clear();
        SessionGrid.ClearSelection();
        SessionTable.Rows.Clear();
        SessionGrid.DataSource = CopyTable(SessionTable);
        Entries.Clear();
        HiddenIds.Clear();
        PeerGrid.ClearSelection();
        PeerTable.Rows.Clear();
        PinnedIds.Clear();
        HostGrid.ClearSelection();
        HostTable.Rows.Clear();
        SummaryList.Items.Clear();
        SessionGrid.DataSource = null;
        PeerGrid.DataSource = null;
        HostGrid.DataSource = null;
        SessionsTab.Text = StringTable.GetString(-1748534905);
        PeersTab.Text = StringTable.GetString(-1748534901);
        HostsTab.Text = StringTable.GetString(-1748534886);
        foreach (FilteredGridControl view in Views)
        {
            view.GetExcludedRows().Clear();
        }
        // Any exception from shutting down the active capture is swallowed so the reset always
        // finishes.
        if (activeCapture != null)
        {
            try
            {
                activeCapture.Shutdown();
            }
            catch
            {
            }
        }
        this.Cursor = Cursors.Default;
        jobState = JobState.Ready;
    }

    /// <summary>
    /// A remote flow could not be fetched because its connection had closed; the wait cursor that
    /// the caller left is reset.
    /// </summary>
    internal void RecoverFromTimeout()
    {
        this.Cursor = Cursors.Default;
    }

    /// <summary>
    /// A path is given here, so CreateCaptureFromGrid does not turn an access failure into null;
    /// the exception reaches this handler and is shown in a message box.
    /// </summary>
    private void OnSaveSelectedClick(object sender, EventArgs e)
    {
        if (saveDialog.ShowDialog() == DialogResult.OK)
        {
            try
            {
                CreateCaptureFromSelection(saveDialog.FileName);
            }
            catch (UnauthorizedAccessException ex)
            {
                MessageBox.Show(ex.Message, ex.GetType().ToString());
            }
        }
    }

    /// <summary>
    /// Hover and leave switch between the two capture images only while a capture is tagged; with
    /// no capture, leaving shows the no-capture image.
    /// </summary>
    private void OnPreviewMouseEnter(object sender, EventArgs e)
    {
        if (previewBox.Tag != null)
        {
            previewBox.Image = ImageResources.GetCaptureHoverImage();
        }
    }

    private void OnPreviewMouseLeave(object sender, EventArgs e)
    {
        if (previewBox.Tag != null)
        {
            previewBox.Image = ImageResources.GetCaptureImage();
            return;
        }
        previewBox.Image = ImageResources.GetNoCaptureImage();
    }

    /// <summary>
    /// Only file lists get Copy; every other payload, including the final fallback, gets Link, so
    /// any drop is accepted.
    /// </summary>
    private void OnDragEnter(object sender, DragEventArgs e)
    {
        if (e.Data.GetDataPresent(DataFormats.FileDrop))
        {
            e.Effect = DragDropEffects.Copy;
            return;
        }
        if (e.Data.GetDataPresent(typeof(string)) && Uri.IsWellFormedUriString(e.Data.GetData(typeof(string)) as string, UriKind.RelativeOrAbsolute))
        {
            e.Effect = DragDropEffects.Link;
            return;
        }
        if (e.Data.GetData(StringTable.GetString(-1748534802)) != null)
        {
            e.Effect = DragDropEffects.Link;
            return;
        }
        if (e.Data.GetDataPresent(StringTable.GetString(-1748534795)))
        {
            e.Effect = DragDropEffects.Link;
            return;
        }
        if (e.Data.GetDataPresent(StringTable.GetString(-1748534835)))
        {
            e.Effect = DragDropEffects.Link;
            return;
        }
        if (e.Data.GetDataPresent(StringTable.GetString(-1748534821)))
        {
            e.Effect = DragDropEffects.Link;
            return;
        }
        if (e.Data.GetDataPresent(StringTable.GetString(-1748534986)))
        {
            e.Effect = DragDropEffects.Link;
            return;
        }
        e.Effect = DragDropEffects.Link;
    }

    private void OnDragDrop(object sender, DragEventArgs e)
    {
        // A drop of exactly one path that equals the preview's own capture is ignored, so dragging
        // the preview file back onto the window does not reload it. Any other file list is loaded.
        if (e.Data.GetDataPresent(DataFormats.FileDrop) && e.Data.GetData(DataFormats.FileDrop) != null)
        {
            string[] paths = (string[])e.Data.GetData(DataFormats.FileDrop);
            string previewPath = null;
            if (previewBox.Tag is CaptureFile)
            {
                previewPath = ((CaptureFile)previewBox.Tag).GetFile().FullName;
            }
            if (paths.Length != 1 || paths[0] != previewPath)
            {
                LoadPaths((IList<string>)paths, true);
                return;
            }
        }
        else
        {
            // A dropped string is analysed when it is a well-formed URI; any other string is
            // reported in a message box.
            if (e.Data.GetDataPresent(typeof(string)))
            {
                string text = e.Data.GetData(typeof(string)) as string;
                if (Uri.IsWellFormedUriString(text, UriKind.RelativeOrAbsolute))
                {
                    StartAnalysis((ICollection<string>)new string[] { text });
                    return;
                }
                MessageBox.Show(StringTable.GetString(-1748535029) + text);
                return;
            }
            // Drops that are neither files nor strings do nothing, apart from breaking into an
            // attached debugger.
            if (Debugger.IsAttached)
            {
                Debugger.Break();
            }
        }
    }

    private void OnFlowListClick(object sender, EventArgs e)
    {
        FlowListForm form = new FlowListForm();
        if (form.ShowDialog(this) == DialogResult.OK)
        {
            // Tuples chosen in the dialog are selected in the current tab, with the view scrolled
            // to the first match.
            SelectFlowsByTuple(form.GetFlowTuples(), false, true);
        }
    }

    private void ShowUnsupportedMessage(string[] paths)
    {
        MessageBox.Show(StringTable.GetString(-1748534937));
    }

    private void SelectAllRows()
    {
        FilteredGridControl view = GetActiveView();
        if (view != null && view.GetGrid() != null)
        {
            view.GetGrid().SelectAll();
        }
    }

    /// <summary>
    /// Picks the predicate for the current tab, and each predicate receives a row ID. With
    /// countOnly, the active view only counts matches and the selection is untouched. Returns 0
    /// when no known tab is selected. Selection by timestamp never scrolls.
    /// </summary>
    private int SelectFlowsByTimestamps(IDictionary<FiveTuple, List<DateTime>> timestamps, bool countOnly)
    {
        CountContext context = new CountContext();
        context.Owner = this;
        context.Timestamps = timestamps;
        if (mainTabs.SelectedTab == SessionsTab)
        {
            FlowFilter filter = new FlowFilter(context.IsFlowInTimeRange);
            if (countOnly)
            {
                return GetActiveView().CountMatchingRows(filter, false);
            }
            return SelectMatchingRows(filter, SessionGrid, false);
        }
        if (mainTabs.SelectedTab == PeersTab)
        {
            FlowFilter filter = new FlowFilter(context.IsConversationMatched);
            if (countOnly)
            {
                return GetActiveView().CountMatchingRows(filter, false);
            }
            return SelectMatchingRows(filter, PeerGrid, false);
        }
        if (mainTabs.SelectedTab == HostsTab)
        {
            FlowFilter filter = new FlowFilter(context.IsHostMatched);
            if (countOnly)
            {
                return GetActiveView().CountMatchingRows(filter, false);
            }
            return SelectMatchingRows(filter, HostGrid, false);
        }
        return 0;
    }

    /// <summary>
    /// Uses the same tab dispatch as SelectFlowsByTimestamps but tests five-tuple membership;
    /// scrollToFirst applies only when rows are actually selected.
    /// </summary>
    private int SelectFlowsByTuple(ISet<FiveTuple> fiveTuples, bool countOnly, bool scrollToFirst)
    {
        FlowSelection selection = new FlowSelection();
        selection.Selected = fiveTuples;
        selection.Owner = this;
        if (mainTabs.SelectedTab == SessionsTab)
        {
            FlowFilter filter = new FlowFilter(selection.IsFlowSelected);
            if (countOnly)
            {
                return GetActiveView().CountMatchingRows(filter, false);
            }
            return SelectMatchingRows(filter, SessionGrid, scrollToFirst);
        }
        if (mainTabs.SelectedTab == PeersTab)
        {
            FlowFilter filter = new FlowFilter(selection.IsConversationSelected);
            if (countOnly)
            {
                return GetActiveView().CountMatchingRows(filter, false);
            }
            return SelectMatchingRows(filter, PeerGrid, scrollToFirst);
        }
        if (mainTabs.SelectedTab == HostsTab)
        {
            FlowFilter filter = new FlowFilter(selection.IsHostSelected);
            if (countOnly)
            {
                return GetActiveView().CountMatchingRows(filter, false);
            }
            return SelectMatchingRows(filter, HostGrid, scrollToFirst);
        }
        return 0;
    }

    /// <summary>
    /// Only visible rows are tested, so rows hidden by the view's filter are never selected. The
    /// filter receives the ID from the row's first cell. Returns the number of rows selected.
    /// </summary>
    private int SelectMatchingRows(FlowFilter filter, DataGridView grid, bool scrollToFirst)
    {
        List<DataGridViewRow> matches = new List<DataGridViewRow>();
        foreach (DataGridViewRow row in grid.Rows)
        {
            if (row.Visible)
            {
                DataRowView rowView = (DataRowView)row.DataBoundItem;
                if (filter((int)rowView.Row.ItemArray[0]))
                {
                    matches.Add(row);
                }
            }
        }
        SelectRows(matches);
        // Scrolls so the first match in grid order becomes the top visible row.
        if (scrollToFirst && matches.Count > 0)
        {
            grid.FirstDisplayedScrollingRowIndex = matches.First().Index;
        }
        return matches.Count;
    }

    /// <summary>
    /// Collects every row that is not selected, clears the selection and selects that set. For
    /// example, with rows 0 to 4 and rows 1 and 3 selected, rows 0, 2 and 4 end up selected.
    /// </summary>
    private void InvertSelection(DataGridView grid)
    {
        List<DataGridViewRow> unselected = new List<DataGridViewRow>();
        foreach (DataGridViewRow row in grid.Rows)
        {
            if (!row.Selected)
            {
                unselected.Add(row);
            }
        }
        grid.ClearSelection();
        SelectRows(unselected);
    }

    /// <summary>
    /// Each Create*Handler builds a fresh object holding its arguments and returns that object's
    /// click method, so each menu item keeps its own filter values.
    /// </summary>
    private EventHandler CreateAddressFilterHandler(IPAddress address)
    {
        return new EventHandler(new AddressFilter() { Owner = this, Address = address }.OnAddressFilterClick);
    }

    private EventHandler CreateCellFilterHandler(DataGridView grid, int columnIndex, object value, ColumnCompareMode mode)
    {
        return new EventHandler(new CellValueSelector() { filterValue = value, grid = grid, columnIndex = columnIndex, filterMode = mode, owner = this }.OnSelectByValueClick);
    }

    /// <summary>
    /// Marks rows while jobState is Selecting, so OnGridSelectionChanged skips each row, and while
    /// the view's grid events are unsubscribed. Events and the Ready state are restored just before
    /// the last row is selected, so that one selection raises a single change that loads details
    /// for the whole set.
    /// </summary>
    private void SelectRows(IList<DataGridViewRow> rows)
    {
        jobState = JobState.Selecting;
        GetActiveView().UnsubscribeGridEvents();
        for (int i = 0; i < rows.Count; i++)
        {
            if (i == rows.Count - 1)
            {
                jobState = JobState.Ready;
                GetActiveView().SubscribeGridEvents();
            }
            rows[i].Selected = true;
        }
        // Covers an empty list, where the loop never restores the events and state.
        if (jobState != JobState.Ready)
        {
            GetActiveView().SubscribeGridEvents();
            jobState = JobState.Ready;
        }
    }

    private EventHandler CreateDetailHandler(IFlowListener flow)
    {
        return new EventHandler(new DetailOpener() { Owner = this, Flow = flow }.OnDetailsClick);
    }

    private EventHandler CreateFlagFilterHandler(int requiredFlags, int excludedFlags)
    {
        // Casting to byte keeps only the low 8 bits in the default unchecked context; for example,
        // 0x112 becomes 0x12.
        return CreateFlagFilterHandler((byte)requiredFlags, (byte)excludedFlags);
    }

    private EventHandler CreateFlagFilterHandler(byte requiredFlags, byte excludedFlags)
    {
        return new EventHandler(new FlagFilter() { Owner = this, RequiredFlags = requiredFlags, ExcludedFlags = excludedFlags }.OnFlagFilterClick);
    }

    private EventHandler CreatePortFilterHandler(int port, IPv4Packet.RFC1700Protocols protocol)
    {
        return new EventHandler(new PortFilter() { Owner = this, Protocol = protocol, Port = port }.OnPortFilterClick);
    }

    /// <summary>
    /// Walks depth-first: a directory's files are added before its subdirectories are visited. An
    /// exception from Directory.GetFiles or GetDirectories ends the whole walk.
    /// </summary>
    private void CollectFiles(ICollection<string> files, string directory)
    {
        foreach (string file in Directory.GetFiles(directory))
        {
            files.Add(file);
        }
        foreach (string subDirectory in Directory.GetDirectories(directory))
        {
            CollectFiles(files, subDirectory);
        }
    }

    private void OnOpenFolderClick(object sender, EventArgs e)
    {
        if (FolderDialog.ShowDialog() == DialogResult.OK)
        {
            // The folder itself is passed to LoadPaths as a single path, not as an expanded file
            // list.
            LoadPaths((IList<string>)new string[] { FolderDialog.SelectedPath }, true);
        }
    }
}
