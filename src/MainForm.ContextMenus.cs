/*
 * Builds the right-click menus and left-click actions for the PeerGrid and HostGrid, resizes the
 * three grids, and handles the SummaryList's copy, remove, select and drag actions. A grid click
 * is hit-tested, the int in cell 0 of the clicked row picks an entry in Peers or Hosts, and menu
 * items are wired to handlers made by CreateDetailHandler and CreateFilterHandler. Each filter
 * handler is a FilterHandlerClosure holding its own text, two flags and target
 * FilteredGridControl. ApplyFontSize, ResizeAllGrids and LimitColumnWidths share one resize path
 * that caps column widths at 300. SummaryList handlers read each item's Tag as a file path string.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;

public sealed partial class MainForm : System.Windows.Forms.Form
{
    /// <summary>
    /// Each grid gets a new Font in the same family at the new size. Row heights are then refit,
    /// and column widths are refit when appSettings.AutoResizeColumns is set.
    /// </summary>
    private void ApplyFontSize(float size)
    {
        SessionGrid.Font = new System.Drawing.Font(SessionGrid.Font.FontFamily, size);
        PeerGrid.Font = new System.Drawing.Font(PeerGrid.Font.FontFamily, size);
        HostGrid.Font = new System.Drawing.Font(HostGrid.Font.FontFamily, size);
        // Grids with no columns yet are skipped, so the TCP_Flags lookup and row resizing run only
        // once columns exist.
        if (SessionGrid.Columns != null && SessionGrid.Columns.Count > 0)
        {
            // The TCP_Flags column has its own font in DefaultCellStyle, which takes precedence
            // over the grid font. It is rebuilt at the new size here, or that column would keep
            // the old size.
            SessionGrid.Columns[MainForm.FlowColumn.TCP_Flags.ToString()].DefaultCellStyle.Font = new System.Drawing.Font(SessionGrid.Columns[MainForm.FlowColumn.TCP_Flags.ToString()].DefaultCellStyle.Font.FontFamily, size);
            // AllCells measures every row, so row heights grow or shrink to match the new font.
            SessionGrid.AutoResizeRows(System.Windows.Forms.DataGridViewAutoSizeRowsMode.AllCells);
        }
        if (PeerGrid.Columns != null && PeerGrid.Columns.Count > 0)
        {
            PeerGrid.AutoResizeRows(System.Windows.Forms.DataGridViewAutoSizeRowsMode.AllCells);
        }
        if (HostGrid.Columns != null && HostGrid.Columns.Count > 0)
        {
            HostGrid.AutoResizeRows(System.Windows.Forms.DataGridViewAutoSizeRowsMode.AllCells);
        }
        if (appSettings.AutoResizeColumns)
        {
            // ResizeAllGrids reads neither argument, so passing this and null is enough for a
            // direct call.
            this.ResizeAllGrids(this, null);
        }
    }

    /// <summary>
    /// Caps every column of all three grids at 300 pixels after fitting each one to its content. It
    /// is shaped as an event handler so it can also be wired to a control event.
    /// </summary>
    private void ResizeAllGrids(object sender, System.EventArgs e)
    {
        this.LimitColumnWidths(SessionGrid, 300);
        this.LimitColumnWidths(PeerGrid, 300);
        this.LimitColumnWidths(HostGrid, 300);
    }

    /// <summary>
    /// First fits every column to its header and cell contents, then trims any that came out wider
    /// than maxWidth. With maxWidth 300, a column measuring 450 ends at 300, while one measuring
    /// 120 stays at 120.
    /// </summary>
    private void LimitColumnWidths(System.Windows.Forms.DataGridView grid, int maxWidth)
    {
        grid.AutoResizeColumns(System.Windows.Forms.DataGridViewAutoSizeColumnsMode.AllCells);
        foreach (System.Windows.Forms.DataGridViewColumn dataGridViewColumn in ((System.Collections.IEnumerable)grid.Columns))
        {
            if (dataGridViewColumn.Width > maxWidth)
            {
                dataGridViewColumn.Width = maxWidth;
            }
        }
    }

    private void OnShowNoticeClick(object sender, System.EventArgs e)
    {
        // The null argument has no effect on what ShowMessage displays.
        this.ShowMessage(null);
    }

    /// <summary>
    /// Displays the same StringTable entry that ShowAboutMessage uses.
    /// </summary>
    private void ShowMessage(string message)
    {
        System.Windows.Forms.MessageBox.Show(StringTable.aun(-1748534937));
    }

    private void RemoveSelectedItems(object sender, System.EventArgs e)
    {
        // The selection is copied into a separate list first, because removing items from
        // SummaryList while enumerating SelectedItems would change the collection being walked.
        System.Collections.Generic.List<System.Windows.Forms.ListViewItem> list = new System.Collections.Generic.List<System.Windows.Forms.ListViewItem>();
        foreach (System.Windows.Forms.ListViewItem listViewItem in SummaryList.SelectedItems)
        {
            list.Add(listViewItem);
        }
        foreach (System.Windows.Forms.ListViewItem item in list)
        {
            SummaryList.Items.Remove(item);
        }
    }

    /// <summary>
    /// Builds the Services grid's context menu from scratch on every click. The menu is cleared first,
    /// so entries from an earlier row never remain.
    /// </summary>
    private void ShowPeerContextMenu(object sender, System.Windows.Forms.MouseEventArgs e)
    {
        // HitTest maps the mouse position to a row and column. Only a hit of type Cell leads to
        // the row-specific entries below.
        System.Windows.Forms.DataGridView.HitTestInfo hitTestInfo = PeerGrid.HitTest(e.X, e.Y);
        peerGridMenu.Items.Clear();
        if (hitTestInfo.Type == System.Windows.Forms.DataGridViewHitTestType.Cell)
        {
            // PeerMenuState keeps Owner and the clicked Conversation alive after this method
            // returns. That lets its OnShowPeerFlowsClick act on the row that was right-clicked.
            MainForm.PeerMenuState holder = new MainForm.PeerMenuState();
            holder.Owner = this;
            // Cell 0 of each row holds an index into Peers, not a display value. Sorting the grid
            // therefore does not break the lookup.
            System.Windows.Forms.DataGridViewRow dataGridViewRow = PeerGrid.Rows[hitTestInfo.RowIndex];
            int index = (int)dataGridViewRow.Cells[0].Value;
            holder.Conversation = Peers[index];
            // A conversation with no flows gets no row entries, so the menu may end up holding
            // only the common items added at the end, or nothing at all.
            if (holder.Conversation.GetFlows().Count > 0)
            {
                // The detail entry opens the flow at index 0. The Hosts menu instead searches for
                // the earliest start time.
                peerGridMenu.Items.Add(StringTable.aun(-1748534541), null, CreateDetailHandler(holder.Conversation.GetFlows()[0]));
                // When any cells are selected, the second entry acts on the selection; otherwise
                // it acts on this row's conversation alone.
                if (PeerGrid.SelectedCells.Count > 0)
                {
                    System.EventHandler eventHandler = OnShowSelectedPeersFlowsClick;
                    this.peerGridMenu.Items.Add(StringTable.aun(-1748534574), null, eventHandler);
                }
                else
                {
                    System.EventHandler eventHandler2 = holder.OnShowPeerFlowsClick;
                    this.peerGridMenu.Items.Add(StringTable.aun(-1748534728), null, eventHandler2);
                }
                peerGridMenu.Items.Add(new System.Windows.Forms.ToolStripSeparator());
                // The two submenus are filled with the same address, endpoint address and port
                // entries. Their handlers differ only in secondFlag: true under the first submenu
                // and false under the second.
                System.Windows.Forms.ToolStripMenuItem toolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem(StringTable.aun(-1748535050));
                System.Windows.Forms.ToolStripMenuItem toolStripMenuItem2 = new System.Windows.Forms.ToolStripMenuItem(StringTable.aun(-1748535096));
                peerGridMenu.Items.Add(toolStripMenuItem);
                peerGridMenu.Items.Add(toolStripMenuItem2);
                toolStripMenuItem.DropDownItems.Add(new System.Windows.Forms.ToolStripMenuItem(StringTable.aun(-1748535256) + holder.Conversation.GetFlowKey().GetAddress().ToString(), null, CreateFilterHandler(StringTable.aun(-1748535256) + holder.Conversation.GetFlowKey().GetAddress().ToString(), false, true, PeerView)));
                toolStripMenuItem.DropDownItems.Add(new System.Windows.Forms.ToolStripMenuItem(StringTable.aun(-1748535256) + holder.Conversation.GetFlowKey().GetEndPoint().Address.ToString(), null, CreateFilterHandler(StringTable.aun(-1748535256) + holder.Conversation.GetFlowKey().GetEndPoint().Address.ToString(), false, true, PeerView)));
                System.Windows.Forms.ToolStripItemCollection dropDownItems = toolStripMenuItem.DropDownItems;
                string text = StringTable.aun(-1748535236) + holder.Conversation.GetFlowKey().GetEndPoint().Port.ToString();
                System.Windows.Forms.ToolStripMenuItem value = new System.Windows.Forms.ToolStripMenuItem(text, null, this.CreateFilterHandler(StringTable.aun(-1748535236) + holder.Conversation.GetFlowKey().GetEndPoint().Port.ToString(), false, true, PeerView));
                dropDownItems.Add(value);
                // These extra entries are offered only when PeerView already has non-empty filter
                // text. They pass firstFlag true, and their label and filter text use different
                // StringTable keys.
                if (PeerView.GetFilterText().Length > 0)
                {
                    toolStripMenuItem.DropDownItems.Add(new System.Windows.Forms.ToolStripMenuItem(StringTable.aun(-1748535296) + holder.Conversation.GetFlowKey().GetAddress().ToString(), null, CreateFilterHandler(StringTable.aun(-1748535268) + holder.Conversation.GetFlowKey().GetAddress().ToString(), true, true, PeerView)));
                    toolStripMenuItem.DropDownItems.Add(new System.Windows.Forms.ToolStripMenuItem(StringTable.aun(-1748535296) + holder.Conversation.GetFlowKey().GetEndPoint().Address.ToString(), null, CreateFilterHandler(StringTable.aun(-1748535268) + holder.Conversation.GetFlowKey().GetEndPoint().Address.ToString(), true, true, PeerView)));
                    System.Windows.Forms.ToolStripItemCollection dropDownItems2 = toolStripMenuItem.DropDownItems;
                    string text2 = StringTable.aun(-1748535188) + holder.Conversation.GetFlowKey().GetEndPoint().Port.ToString();
                    System.Windows.Forms.ToolStripMenuItem value2 = new System.Windows.Forms.ToolStripMenuItem(text2, null, this.CreateFilterHandler(StringTable.aun(-1748535176) + holder.Conversation.GetFlowKey().GetEndPoint().Port.ToString(), true, true, PeerView));
                    dropDownItems2.Add(value2);
                }
                toolStripMenuItem2.DropDownItems.Add(new System.Windows.Forms.ToolStripMenuItem(StringTable.aun(-1748535256) + holder.Conversation.GetFlowKey().GetAddress().ToString(), null, CreateFilterHandler(StringTable.aun(-1748535256) + holder.Conversation.GetFlowKey().GetAddress().ToString(), false, false, PeerView)));
                toolStripMenuItem2.DropDownItems.Add(new System.Windows.Forms.ToolStripMenuItem(StringTable.aun(-1748535256) + holder.Conversation.GetFlowKey().GetEndPoint().Address.ToString(), null, CreateFilterHandler(StringTable.aun(-1748535256) + holder.Conversation.GetFlowKey().GetEndPoint().Address.ToString(), false, false, PeerView)));
                System.Windows.Forms.ToolStripItemCollection dropDownItems3 = toolStripMenuItem2.DropDownItems;
                string text3 = StringTable.aun(-1748535236) + holder.Conversation.GetFlowKey().GetEndPoint().Port.ToString();
                System.Windows.Forms.ToolStripMenuItem value3 = new System.Windows.Forms.ToolStripMenuItem(text3, null, this.CreateFilterHandler(StringTable.aun(-1748535236) + holder.Conversation.GetFlowKey().GetEndPoint().Port.ToString(), false, false, PeerView));
                dropDownItems3.Add(value3);
                if (PeerView.GetFilterText().Length > 0)
                {
                    toolStripMenuItem2.DropDownItems.Add(new System.Windows.Forms.ToolStripMenuItem(StringTable.aun(-1748535296) + holder.Conversation.GetFlowKey().GetAddress().ToString(), null, CreateFilterHandler(StringTable.aun(-1748535268) + holder.Conversation.GetFlowKey().GetAddress().ToString(), true, false, PeerView)));
                    toolStripMenuItem2.DropDownItems.Add(new System.Windows.Forms.ToolStripMenuItem(StringTable.aun(-1748535296) + holder.Conversation.GetFlowKey().GetEndPoint().Address.ToString(), null, CreateFilterHandler(StringTable.aun(-1748535268) + holder.Conversation.GetFlowKey().GetEndPoint().Address.ToString(), true, false, PeerView)));
                    System.Windows.Forms.ToolStripItemCollection dropDownItems4 = toolStripMenuItem2.DropDownItems;
                    string text4 = StringTable.aun(-1748535188) + holder.Conversation.GetFlowKey().GetEndPoint().Port.ToString();
                    System.Windows.Forms.ToolStripMenuItem value4 = new System.Windows.Forms.ToolStripMenuItem(text4, null, this.CreateFilterHandler(StringTable.aun(-1748535176) + holder.Conversation.GetFlowKey().GetEndPoint().Port.ToString(), true, false, PeerView));
                    dropDownItems4.Add(value4);
                }
                // After the address and port entries, the clicked row is handed to
                // BuildRowFilterMenu, then AddColumnFilterItems fills the third submenu from the
                // same row.
                BuildRowFilterMenu(peerGridMenu, dataGridViewRow);
                peerGridMenu.Items.Add(new System.Windows.Forms.ToolStripSeparator());
                // The Ctrl+A shortcut is attached to the menu item, so it appears alongside the
                // item's text.
                peerGridMenu.Items.Add(new System.Windows.Forms.ToolStripMenuItem(StringTable.aun(-1748534768), null, OnSelectAllPeersClick, System.Windows.Forms.Keys.A | System.Windows.Forms.Keys.Control));
                System.Windows.Forms.ToolStripMenuItem toolStripMenuItem3 = new System.Windows.Forms.ToolStripMenuItem(StringTable.aun(-1748534666));
                peerGridMenu.Items.Add(toolStripMenuItem3);
                AddColumnFilterItems(PeerGrid, dataGridViewRow, toolStripMenuItem3);
                peerGridMenu.Items.Add(new System.Windows.Forms.ToolStripSeparator());
                // Disabled items act as read-only labels showing the conversation's two addresses;
                // they cannot be clicked.
                MenuHelper.DisableItem(peerGridMenu.Items.Add(string.Concat(StringTable.aun(-1748534409), holder.Conversation.GetFlowKey().GetAddress().ToString())));
                MenuHelper.DisableItem(peerGridMenu.Items.Add(string.Concat(StringTable.aun(-1748534409), holder.Conversation.GetFlowKey().GetEndPoint().Address.ToString())));
                // The Hostname cell holds comma-separated names, and each trimmed name gets its
                // own disabled line. A value of "alpha, beta" gives two lines ending in "alpha"
                // and "beta". A missing or non-string value is skipped by the as cast.
                string hostnames = dataGridViewRow.Cells[MainForm.ServiceColumn.Hostname.ToString()].Value as string;
                if (hostnames != null && hostnames.Length > 0)
                {
                    foreach (string hostname in hostnames.Split(new char[] { ',' }))
                    {
                        MenuHelper.DisableItem(peerGridMenu.Items.Add(StringTable.aun(-1748534409) + hostname.Trim()));
                    }
                }
            }
        }
        // Common items are added whenever any cell is selected, even if this click missed a cell
        // and the menu was left empty.
        if (this.PeerGrid.SelectedCells.Count > 0)
        {
            this.AddCommonMenuItems(peerGridMenu, true);
        }
    }

    /// <summary>
    /// A left click on a cell opens the detail view of the row's first flow at once, calling the
    /// same handler the context menu would attach. Right clicks and clicks outside cells do nothing
    /// here.
    /// </summary>
    private void InvokePeerCellAction(object sender, System.Windows.Forms.MouseEventArgs e)
    {
        if (e.Button == System.Windows.Forms.MouseButtons.Left)
        {
            System.Windows.Forms.DataGridView.HitTestInfo hitTestInfo = PeerGrid.HitTest(e.X, e.Y);
            if (hitTestInfo.Type == System.Windows.Forms.DataGridViewHitTestType.Cell)
            {
                System.Windows.Forms.DataGridViewRow dataGridViewRow = PeerGrid.Rows[hitTestInfo.RowIndex];
                int index = (int)dataGridViewRow.Cells[0].Value;
                FlowRoundTripTracker tracker = Peers[index];
                if (tracker.GetFlows().Count > 0)
                {
                    // The MouseEventArgs is passed on as plain EventArgs to the created handler.
                    CreateDetailHandler(tracker.GetFlows()[0]).Invoke(sender, e);
                }
            }
        }
    }

    /// <summary>
    /// Values below 1 turn the box grey and 1 or more turn it white. For example, 0 or 0.5 shows
    /// grey, while 1 or 25 shows white.
    /// </summary>
    private void UpdateLimitColor(object sender, System.EventArgs e)
    {
        if (limitInput.Value < new decimal(1.0))
        {
            limitInput.BackColor = System.Drawing.Color.LightGray;
            return;
        }
        limitInput.BackColor = System.Drawing.Color.White;
    }

    private void SelectLimitText(object sender, System.EventArgs e)
    {
        // Selects the whole current text so typing replaces it.
        limitInput.Select(0, limitInput.Text.Length);
    }

    /// <summary>
    /// Builds the Hosts grid's context menu. It is cleared on every open, like the Services menu.
    /// </summary>
    private void ShowHostContextMenu(object sender, System.Windows.Forms.MouseEventArgs e)
    {
        System.Windows.Forms.DataGridView.HitTestInfo hitTestInfo = HostGrid.HitTest(e.X, e.Y);
        hostGridMenu.Items.Clear();
        if (hitTestInfo.Type == System.Windows.Forms.DataGridViewHitTestType.Cell)
        {
            // HostMenuState holds the clicked HostStatistics as Source, so OnShowHostFlowsClick
            // can reach it after the menu opens.
            MainForm.HostMenuState state = new MainForm.HostMenuState();
            state.Owner = this;
            System.Windows.Forms.DataGridViewRow dataGridViewRow = this.HostGrid.Rows[hitTestInfo.RowIndex];
            int index = (int)dataGridViewRow.Cells[0].Value;
            state.Source = Hosts[index];
            if (state.Source.GetFlows().Count > 0)
            {
                // Starts from the first flow and keeps the one with the earliest start time. On a
                // tie the earlier flow is kept.
                IFlowListener selectedFlow = System.Linq.Enumerable.First(state.Source.GetFlows());
                foreach (IFlowListener flow in state.Source.GetFlows())
                {
                    if (((IFlow)flow).GetStartTime() < ((IFlow)selectedFlow).GetStartTime())
                    {
                        selectedFlow = flow;
                    }
                }
                hostGridMenu.Items.Add(StringTable.aun(-1748534541), null, CreateDetailHandler(selectedFlow));
                // When any cells are selected, the flows entry acts on the selection; otherwise it
                // acts on the clicked host.
                if (HostGrid.SelectedCells.Count > 0)
                {
                    System.EventHandler eventHandler = OnShowSelectedHostsFlowsClick;
                    this.hostGridMenu.Items.Add(StringTable.aun(-1748534698), null, eventHandler);
                }
                else
                {
                    System.EventHandler eventHandler2 = state.OnShowHostFlowsClick;
                    this.hostGridMenu.Items.Add(StringTable.aun(-1748534728), null, eventHandler2);
                }
                this.hostGridMenu.Items.Add(new System.Windows.Forms.ToolStripSeparator());
                System.Windows.Forms.ToolStripMenuItem toolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem(StringTable.aun(-1748535050));
                System.Windows.Forms.ToolStripMenuItem toolStripMenuItem2 = new System.Windows.Forms.ToolStripMenuItem(StringTable.aun(-1748535096));
                this.hostGridMenu.Items.Add(toolStripMenuItem);
                this.hostGridMenu.Items.Add(toolStripMenuItem2);
                // Builds one filter string from the host's ports. Each TCP port is added after one
                // StringTable prefix and each UDP port after another, in the order the enumerators
                // return them.
                System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
                foreach (ushort num in state.Source.EnumerateTcpSourcePorts())
                {
                    stringBuilder.Append(StringTable.aun(-1748533839) + num.ToString());
                }
                foreach (ushort num2 in state.Source.EnumerateUdpServerPorts())
                {
                    stringBuilder.Append(StringTable.aun(-1748533875) + num2.ToString());
                }
                // The first four characters are cut only when the builder holds more than four.
                // With TCP port 80 and UDP port 53, the text is prefixA+"80"+prefixB+"53", and its
                // first four characters are removed.
                if (stringBuilder.Length > 4)
                {
                    stringBuilder.Remove(0, 4);
                }
                // The subnet entry uses GetSubnetNotation, while the next entry uses the port
                // string as both its label and its filter text.
                toolStripMenuItem.DropDownItems.Add(new System.Windows.Forms.ToolStripMenuItem(StringTable.aun(-1748533863) + state.Source.GetSubnetNotation(), null, CreateFilterHandler(StringTable.aun(-1748533863) + state.Source.GetSubnetNotation(), false, true, this.HostView)));
                toolStripMenuItem.DropDownItems.Add(new System.Windows.Forms.ToolStripMenuItem(stringBuilder.ToString(), null, CreateFilterHandler(stringBuilder.ToString(), false, true, this.HostView)));
                // As in the peer menu, the extra entry needs existing filter text in HostView and
                // passes firstFlag true.
                if (HostView.GetFilterText().Length > 0)
                {
                    toolStripMenuItem.DropDownItems.Add(new System.Windows.Forms.ToolStripMenuItem(StringTable.aun(-1748533780) + stringBuilder.ToString(), null, CreateFilterHandler(StringTable.aun(-1748533761) + stringBuilder.ToString(), true, true, HostView)));
                }
                toolStripMenuItem2.DropDownItems.Add(new System.Windows.Forms.ToolStripMenuItem(StringTable.aun(-1748533863) + state.Source.GetSubnetNotation(), null, CreateFilterHandler(StringTable.aun(-1748533863) + state.Source.GetSubnetNotation(), false, false, HostView)));
                toolStripMenuItem2.DropDownItems.Add(new System.Windows.Forms.ToolStripMenuItem(stringBuilder.ToString(), null, CreateFilterHandler(stringBuilder.ToString(), false, false, HostView)));
                if (HostView.GetFilterText().Length > 0)
                {
                    toolStripMenuItem2.DropDownItems.Add(new System.Windows.Forms.ToolStripMenuItem(StringTable.aun(-1748533780) + stringBuilder.ToString(), null, CreateFilterHandler(StringTable.aun(-1748533761) + stringBuilder.ToString(), true, false, HostView)));
                }
                BuildRowFilterMenu(hostGridMenu, dataGridViewRow);
                hostGridMenu.Items.Add(new System.Windows.Forms.ToolStripSeparator());
                hostGridMenu.Items.Add(new System.Windows.Forms.ToolStripMenuItem(StringTable.aun(-1748533822), null, OnSelectAllHostsClick, System.Windows.Forms.Keys.A | System.Windows.Forms.Keys.Control));
                System.Windows.Forms.ToolStripMenuItem toolStripMenuItem3 = new System.Windows.Forms.ToolStripMenuItem(StringTable.aun(-1748533795));
                hostGridMenu.Items.Add(toolStripMenuItem3);
                AddColumnFilterItems(HostGrid, dataGridViewRow, toolStripMenuItem3);
            }
            // Unlike the peer menu, the address and hostname labels are added even when the host
            // has no flows, as long as a cell was hit.
            MenuHelper.DisableItem(hostGridMenu.Items.Add(StringTable.aun(-1748534409) + state.Source.GetAddress().ToString()));
            string hostnames = dataGridViewRow.Cells[MainForm.HostColumn.Hostname.ToString()].Value as string;
            if (hostnames != null && hostnames.Length > 0)
            {
                foreach (string hostname in hostnames.Split(new char[] { ',' }))
                {
                    MenuHelper.DisableItem(hostGridMenu.Items.Add(StringTable.aun(-1748534409) + hostname.Trim()));
                }
            }
        }
        if (this.HostGrid.SelectedCells.Count > 0)
        {
            this.AddCommonMenuItems(hostGridMenu, true);
        }
    }

    private void OnOpenRemoteFlowsClick(object sender, System.EventArgs e)
    {
        // The picker either names a capture path or supplies an engine with flows. A non-empty
        // path takes priority and starts analysis of that single file.
        AddressPickerForm picker = new AddressPickerForm();

        try
        {
            if (picker.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                if (picker.GetCapturePath() != null && picker.GetCapturePath().Length > 0)
                {
                    StartAnalysis(new string[]
                    {
                        picker.GetCapturePath()
                    });
                }
                else if (picker.GetEngine() != null)
                {
                    // An open capture is shut down before it is replaced. Errors from Shutdown are
                    // swallowed so the new engine is still adopted.
                    if (activeCapture != null && activeCapture.IsOpen())
                    {
                        try
                        {
                            activeCapture.Shutdown();
                        }
                        catch (System.Exception)
                        {
                        }
                    }
                    activeCapture = picker.GetEngine();
                    // Each BasicFlow is wrapped in a CachedFlow built from the new activeCapture
                    // and the current serviceFilters, captures, ShowAllBox state and protocol
                    // ports. The list then feeds BuildHostReports.
                    System.Collections.Generic.List<IFlowListener> list = new System.Collections.Generic.List<IFlowListener>();
                    foreach (FlowUtils.BasicFlow basicFlow in picker.GetFlows())
                    {
                        list.Add(new CachedFlow(basicFlow, activeCapture, serviceFilters, captures, ShowAllBox.Checked, GetProtocolPorts()));
                    }
                    BuildHostReports(list);
                }
            }
        }
        finally
        {
            // The picker is disposed in finally, so it is released even if analysis or report
            // building throws.
            picker.Dispose();
        }
    }

    private void OnSaveCaptureCopyClick(object sender, System.EventArgs e)
    {
        CaptureFile file;
        // The CaptureFile is resolved from the clicked ToolStripItem, with previewBox.Tag passed
        // as the alternative value.
        GeneralUtils.FindToolStripItemTag<CaptureFile>(sender as System.Windows.Forms.ToolStripItem, out file, previewBox.Tag as CaptureFile);
        // The && chain short-circuits, so the save dialog opens only after the file and its
        // FullName have been confirmed non-null.
        if (file != null && file.GetFile() != null && file.GetFile().FullName != null && saveDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
        {
            try
            {
                // The third argument true lets the copy overwrite an existing file at the chosen
                // path. Any IO failure is shown in a message box titled with the exception type.
                System.IO.File.Copy(file.GetFile().FullName, saveDialog.FileName, true);
            }
            catch (System.Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message, ex.GetType().ToString());
            }
        }
    }

    private void OnEmptyClick(object sender, System.EventArgs e)
    {
    }

    /// <summary>
    /// A left click opens the flow with the earliest start time, chosen the same way as in the
    /// context menu. The Hosts grid menu is cleared here as well.
    /// </summary>
    private void InvokeHostCellAction(object sender, System.Windows.Forms.MouseEventArgs e)
    {
        if (e.Button == System.Windows.Forms.MouseButtons.Left)
        {
            System.Windows.Forms.DataGridView.HitTestInfo hitTestInfo = HostGrid.HitTest(e.X, e.Y);
            if (hitTestInfo.Type == System.Windows.Forms.DataGridViewHitTestType.Cell)
            {
                System.Windows.Forms.DataGridViewRow dataGridViewRow = HostGrid.Rows[hitTestInfo.RowIndex];
                int index = (int)dataGridViewRow.Cells[0].Value;
                HostStatistics host = Hosts[index];
                hostGridMenu.Items.Clear();
                if (host.GetFlows().Count > 0)
                {
                    IFlowListener selectedFlow = System.Linq.Enumerable.First(host.GetFlows());
                    foreach (IFlowListener flow in host.GetFlows())
                    {
                        if (((IFlow)flow).GetStartTime() < ((IFlow)selectedFlow).GetStartTime())
                        {
                            selectedFlow = flow;
                        }
                    }
                    CreateDetailHandler(selectedFlow).Invoke(sender, e);
                }
            }
        }
    }

    private void OnFilterKeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
    {
        // Enter is suppressed so the text box does not act on it further. Only filter text that
        // FlowFilter.IsValidFilter accepts triggers OnRemoveMissingFilesClick; invalid text does
        // nothing more.
        if (e.KeyCode == System.Windows.Forms.Keys.Return)
        {
            e.SuppressKeyPress = true;
            if (global::FlowFilter.IsValidFilter(filterBox.Text))
            {
                OnRemoveMissingFilesClick(sender, e);
                return;
            }
        }
        else if (e.Control && e.KeyCode == System.Windows.Forms.Keys.A)
        {
            // Ctrl+A is handled by hand and selects all text in filterBox.
            e.SuppressKeyPress = true;
            filterBox.SelectAll();
        }
    }

    /// <summary>
    /// Ctrl+A marks every SummaryList item as selected, and the key press is suppressed.
    /// </summary>
    private void OnListKeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
    {
        if (e.Control && e.KeyCode == System.Windows.Forms.Keys.A)
        {
            e.SuppressKeyPress = true;
            foreach (object obj in SummaryList.Items)
            {
                ((System.Windows.Forms.ListViewItem)obj).Selected = true;
            }
        }
    }

    /// <summary>
    /// A drag starts only for an item whose Tag is a string naming a file that exists. The drag
    /// offers that one path in FileDrop format with the Copy effect.
    /// </summary>
    private void StartFileDrag(object sender, System.Windows.Forms.ItemDragEventArgs e)
    {
        System.Windows.Forms.ListViewItem listViewItem = e.Item as System.Windows.Forms.ListViewItem;
        if (listViewItem != null && listViewItem != null && listViewItem.Tag != null)
        {
            string text = listViewItem.Tag as string;
            if (text != null && System.IO.File.Exists(text))
            {
                System.Windows.Forms.DataObject dataObject = new System.Windows.Forms.DataObject(System.Windows.Forms.DataFormats.FileDrop, new string[]
                {
                    text
                });
                try
                {
                    this.DoDragDrop(dataObject, System.Windows.Forms.DragDropEffects.Copy);
                }
                catch
                {
                    // A failure during DoDragDrop is logged as a warning together with the path
                    // instead of being raised.
                    SharedUtils.Logger.Log(StringTable.aun(-1748533954) + text, SharedUtils.Logger.EventLogEntryType.Warning, false);
                }
            }
        }
    }

    private void ShowAboutMessage(object sender, System.EventArgs e)
    {
        System.Windows.Forms.MessageBox.Show(StringTable.aun(-1748534937));
    }

    private void OnNoAction(object sender, System.EventArgs e)
    {
    }

    /// <summary>
    /// Copies the fourth column's text (SubItems[3]) of the first selected item only; the break
    /// ends the loop after one item. The true argument keeps the data on the clipboard after the
    /// application exits. Any exception, such as a missing subitem or a busy clipboard, is
    /// swallowed.
    /// </summary>
    private void CopyFileHash(object sender, System.EventArgs e)
    {
        try
        {
            foreach (object obj in SummaryList.SelectedItems)
            {
                System.Windows.Forms.ListViewItem listViewItem = (System.Windows.Forms.ListViewItem)obj;
                System.Windows.Forms.Clipboard.SetDataObject(listViewItem.SubItems[3].Text, true);
                break;
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// Copies the first selected item's Tag as a string. A Tag that is not a string becomes null,
    /// which SetDataObject rejects, and the empty catch absorbs that.
    /// </summary>
    private void CopyFilePath(object sender, System.EventArgs e)
    {
        try
        {
            foreach (object obj in SummaryList.SelectedItems)
            {
                System.Windows.Forms.ListViewItem listViewItem = (System.Windows.Forms.ListViewItem)obj;
                System.Windows.Forms.Clipboard.SetDataObject((listViewItem.Tag as string), true);
                break;
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// Runs only when LicenseInfo's TryGetSetting fails. The user is shown an OK/Cancel dialog.
    /// </summary>
    private void ExitIfOffline(object sender, System.EventArgs e)
    {
        string text;
        if (!LicenseInfo.GetInstance().TryGetSetting(out text))
        {
            if (System.Windows.Forms.MessageBox.Show(StringTable.aun(-1748534000), StringTable.aun(-1748534047), System.Windows.Forms.MessageBoxButtons.OKCancel, System.Windows.Forms.MessageBoxIcon.Hand) == System.Windows.Forms.DialogResult.OK)
            {
                try
                {
                    // On OK, a host name from StringTable is resolved, and another StringTable
                    // entry is started as a process only if the name resolves to at least one
                    // address. DNS and start errors are ignored.
                    System.Net.IPHostEntry hostEntry = System.Net.Dns.GetHostEntry(StringTable.aun(-1748534024));
                    if (hostEntry != null && hostEntry.AddressList.Length != 0)
                    {
                        System.Diagnostics.Process.Start(StringTable.aun(-1748534060));
                    }
                }
                catch
                {
                }
            }
            // The application exits whether the user chose OK or Cancel.
            System.Windows.Forms.Application.Exit();
        }
    }

    /// <summary>
    /// Removes the selected SummaryList items first, then calls OnRemoveMissingFilesClick, so that
    /// call runs after the selection is gone.
    /// </summary>
    private void RemoveAndReload(object sender, System.EventArgs e)
    {
        this.RemoveSelectedItems(sender, e);
        this.OnRemoveMissingFilesClick(sender, e);
    }

    /// <summary>
    /// Each call makes a new FilterHandlerClosure holding the text, both flags and the target
    /// control, and returns its bound OnFilterItemClick. Every menu item therefore keeps its own
    /// values, and no state is shared between items.
    /// </summary>
    private System.EventHandler CreateFilterHandler(string text, bool firstFlag, bool secondFlag, FilteredGridControl filterControl)
    {
        return new MainForm.FilterHandlerClosure
        {
            Tracker = filterControl,
            Text = text,
            FirstFlag = firstFlag,
            SecondFlag = secondFlag
        }.OnFilterItemClick;
    }

    /// <summary>
    /// Owned components are disposed only on an explicit dispose (disposing true). The base Form is
    /// disposed in every case.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }
}
