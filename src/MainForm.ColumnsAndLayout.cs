/*
 * Finishes the on-screen setup of the flow, service and host grids once their tables are loaded,
 * and selects grid rows whose cell passes a comparison with a chosen value. ApplyLayout writes row
 * counts into the three tab captions, initialises the session view, marks the job as done, then
 * sets alignment, display formats, widths and visibility from the application settings and check
 * boxes before reapplying the service filter and enabling two menu items. Columns are always
 * looked up by the name of a FlowColumn, ServiceColumn or HostColumn member. CellValueSelector
 * carries a grid, column, value and compare mode, and its click handler gathers visible unselected
 * rows that pass and hands them to SelectRows.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

public sealed partial class MainForm : Form
{
    /// <summary>
    /// Member names double as grid column names through ToString(), so renaming a member breaks
    /// every Columns[...] lookup that uses it.
    /// </summary>
    internal enum FlowColumn { Flow_ID, Client_IP, Client_Port, Server_IP, Server_Port, Transport, Hostname, Alexa_Domain, Umbrella_Domain, ASN, AS_Org, Start, End, Duration, Frames, Payload_Bytes, PCR, TCP_Flags, Protocol, Sub_Proto, Protocol_Certainty, iRTT_ms, File_ID, Gantt_Chart }
    /// <summary>
    /// Same naming rule as FlowColumn, applied to the host grid.
    /// </summary>
    internal enum HostColumn { Host_ID, IP, Flows, Frames, Open_TCP_Ports, Open_UDP_Ports, Country, ASN, AS_Org, IP_TTL, TCP_WindowSize, Bytes_Sent, Bytes_Received, First_Seen, Last_Seen, OS, Hostname, Alexa_Domain, Umbrella_Domain, DNS_Fails }
    /// <summary>
    /// Same naming rule, applied to the service grid.
    /// </summary>
    internal enum ServiceColumn { Service_ID, Client_IP, Server_IP, Server_Port, Transport, Flows, Total_Duration, Periodicity, Period, Protocol, Client_Payload_Bytes, Server_Payload_Bytes, Hostname, Alexa_Domain, Umbrella_Domain, iRTT_ms, ASN, AS_Org }
    /// <summary>
    /// Predicate delegate taking one Int32 and returning whether it passes.
    /// </summary>
    internal delegate bool FlowFilter(Int32 it);
    private enum ProtocolDetectionMode { Fast, Thorough, Normal }
    /// <summary>
    /// ApplyLayout moves the owner's jobState to Done.
    /// </summary>
    private enum JobState { None, Idle, Running, Loading, Selecting, Sorting, Ready, Done }

    private sealed partial class FilterEvaluator
    {
        /// <summary>
        /// Expects the three tables bound to their grids with every enum-named column present,
        /// because the lookups below index Columns by name and use the result directly.
        /// </summary>
        internal void ApplyLayout()
        {
            // The caption embeds the current row count, so 1500 rows gives "Showing 1500 dissected
            // flows. ...".
            Owner.SessionsTab.Text = "Showing " + Owner.SessionTable.Rows.Count + " dissected flows. Use the 'Filter FLOWS table' tab for filtering.";
            Owner.SessionView.Initialize(Owner.SessionTable, Owner.SessionGrid, Mode, "FULL");
            // The job is marked Done right after the session view is initialised, ahead of the
            // column styling that follows.
            Owner.jobState = MainForm.JobState.Done;

            Owner.SessionGrid.ClearSelection();

            Owner.PeersTab.Text = "Showing " + Owner.PeerTable.Rows.Count + " identified services. Use the 'Filter SERVICES table' tab for filtering.";
            Owner.PeerGrid.ClearSelection();

            // Right-aligns int columns whose name lacks "_IP", and every long column whatever its
            // name, since && binds tighter than ||.
            foreach (DataGridViewColumn @column in Owner.SessionGrid.Columns) { if (!@column.Name.Contains("_IP") && @column.ValueType == typeof (int) || @column.ValueType == typeof (long)) @column.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight; }

            foreach (DataGridViewColumn @column in Owner.PeerGrid.Columns) { if (!@column.Name.Contains("_IP") && @column.ValueType == typeof (int) || @column.ValueType == typeof (long)) @column.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight; }

            // The host grid right-aligns every int or long column, with no name exception.
            foreach (DataGridViewColumn @column in Owner.HostGrid.Columns) { if (@column.ValueType == typeof (int) || @column.ValueType == typeof (long)) @column.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight; }


            Owner.HostsTab.Text = "Showing " + Owner.HostTable.Rows.Count + " discovered hosts. Use the 'Filter HOSTS table' tab for filtering.";
            Owner.HostGrid.ClearSelection();

            foreach (DataGridViewColumn @column in Owner.HostGrid.Columns) { if (@column.ValueType == typeof (int) || @column.ValueType == typeof (long)) @column.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight; }

            // A monospace font at the grid's current font size keeps flag characters in fixed
            // positions.
            Owner.SessionGrid.Columns[(MainForm.FlowColumn.TCP_Flags).ToString()].DefaultCellStyle.Font = new Font(FontFamily.GenericMonospace, Owner.SessionGrid.DefaultCellStyle.Font.Size);
            // Seven "f" digits show ten-millionths of a second and "tt" appends the AM/PM
            // designator.
            Owner.SessionGrid.Columns[(MainForm.FlowColumn.Start).ToString()].DefaultCellStyle.Format = "yyyy-MM-dd HH:mm:ss.fffffff tt";
            Owner.SessionGrid.Columns[(MainForm.FlowColumn.End).ToString()].DefaultCellStyle.Format = "yyyy-MM-dd HH:mm:ss.fffffff tt";

            // The % specifier multiplies by 100, so 0.1234 displays as "12.34 %"; alignment is set
            // here because the generic pass above only touches int and long columns.
            Owner.SessionGrid.Columns[(MainForm.FlowColumn.PCR).ToString()].DefaultCellStyle.Format = "##0.00 %";
            Owner.SessionGrid.Columns[(MainForm.FlowColumn.PCR).ToString()].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;

            // One decimal place after scaling: 0.9876 displays as "98.8 %".
            Owner.SessionGrid.Columns[(MainForm.FlowColumn.Protocol_Certainty).ToString()].DefaultCellStyle.Format = "##0.0 %";
            Owner.SessionGrid.Columns[(MainForm.FlowColumn.Protocol_Certainty).ToString()].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;

            // Two decimals with at least one integer digit, so 0.5 shows as "0.50".
            Owner.SessionGrid.Columns[(MainForm.FlowColumn.iRTT_ms).ToString()].DefaultCellStyle.Format = "##0.00";

            Owner.PeerGrid.Columns[(MainForm.ServiceColumn.Flows).ToString()].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
            // Same percent scaling as the flow grid: 0.25 shows as "25.0 %".
            Owner.PeerGrid.Columns[(MainForm.ServiceColumn.Periodicity).ToString()].DefaultCellStyle.Format = "##0.0 %";
            Owner.PeerGrid.Columns[(MainForm.ServiceColumn.Periodicity).ToString()].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
            // A TimeSpan custom format needs ":" and "." escaped as literals; 1 h 2 min 3.5 s
            // displays as "01:02:03.5000".
            Owner.PeerGrid.Columns[(MainForm.ServiceColumn.Period).ToString()].DefaultCellStyle.Format = "hh\\:mm\\:ss\\.ffff";
            Owner.PeerGrid.Columns[(MainForm.ServiceColumn.iRTT_ms).ToString()].DefaultCellStyle.Format = "##0.00";

            // No space before the percent sign here, so 0.05 displays as "5.00%".
            Owner.HostGrid.Columns[(MainForm.HostColumn.DNS_Fails).ToString()].DefaultCellStyle.Format = "##0.00%";
            Owner.HostGrid.Columns[(MainForm.HostColumn.DNS_Fails).ToString()].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
            // The header and the column's cells carry the same hint text.
            Owner.HostGrid.Columns[(MainForm.HostColumn.DNS_Fails).ToString()].HeaderCell.ToolTipText = "Can indicate 0-RTT/DoH support (QUIC) or malware attempting DNS tunneling";
            Owner.HostGrid.Columns[(MainForm.HostColumn.DNS_Fails).ToString()].ToolTipText = "Can indicate 0-RTT/DoH support (QUIC) or malware attempting DNS tunneling";

            // Either sizes all grids through ResizeAllGrids, or falls back to the fixed pixel
            // widths below for the narrow ID and numeric columns; columns not listed keep their
            // current width.
            if (Owner.appSettings.AutoResizeColumns) { Owner.ResizeAllGrids(Owner, null); }
            else
            {
                Owner.SessionGrid.Columns[(MainForm.FlowColumn.Client_Port).ToString()].Width = 70;
                Owner.SessionGrid.Columns[(MainForm.FlowColumn.Server_Port).ToString()].Width = 70;
                Owner.SessionGrid.Columns[(MainForm.FlowColumn.Flow_ID).ToString()].Width = 60;
                Owner.SessionGrid.Columns[(MainForm.FlowColumn.Transport).ToString()].Width = 60;
                Owner.SessionGrid.Columns[(MainForm.FlowColumn.ASN).ToString()].Width = 50;
                Owner.SessionGrid.Columns[(MainForm.FlowColumn.TCP_Flags).ToString()].Width = 80;
                Owner.SessionGrid.Columns[(MainForm.FlowColumn.Start).ToString()].Width = 120;
                Owner.SessionGrid.Columns[(MainForm.FlowColumn.End).ToString()].Width = 120;
                Owner.SessionGrid.Columns[(MainForm.FlowColumn.PCR).ToString()].Width = 40;
                Owner.SessionGrid.Columns[(MainForm.FlowColumn.Protocol).ToString()].Width = 60;
                Owner.SessionGrid.Columns[(MainForm.FlowColumn.Sub_Proto).ToString()].Width = 60;
                Owner.SessionGrid.Columns[(MainForm.FlowColumn.Protocol_Certainty).ToString()].Width = 40;
                Owner.SessionGrid.Columns[(MainForm.FlowColumn.iRTT_ms).ToString()].Width = 70;
                Owner.SessionGrid.Columns[(MainForm.FlowColumn.Frames).ToString()].Width = 60;
                Owner.SessionGrid.Columns[(MainForm.FlowColumn.File_ID).ToString()].Width = 50;

                Owner.PeerGrid.Columns[(MainForm.ServiceColumn.Service_ID).ToString()].Width = 60;
                Owner.PeerGrid.Columns[(MainForm.ServiceColumn.Server_Port).ToString()].Width = 70;
                Owner.PeerGrid.Columns[(MainForm.ServiceColumn.Transport).ToString()].Width = 60;
                Owner.PeerGrid.Columns[(MainForm.ServiceColumn.Flows).ToString()].Width = 60;
                Owner.PeerGrid.Columns[(MainForm.ServiceColumn.ASN).ToString()].Width = 50;
                Owner.PeerGrid.Columns[(MainForm.ServiceColumn.Periodicity).ToString()].Width = 60;
                Owner.PeerGrid.Columns[(MainForm.ServiceColumn.Period).ToString()].Width = 70;
                Owner.PeerGrid.Columns[(MainForm.ServiceColumn.iRTT_ms).ToString()].Width = 60;

                Owner.HostGrid.Columns[(MainForm.HostColumn.Host_ID).ToString()].Width = 60;
                Owner.HostGrid.Columns[(MainForm.HostColumn.Flows).ToString()].Width = 60;
                Owner.HostGrid.Columns[(MainForm.HostColumn.ASN).ToString()].Width = 50;
                Owner.HostGrid.Columns[(MainForm.HostColumn.DNS_Fails).ToString()].Width = 80;
            }

            // The protocol, sub-protocol and certainty columns are shown or hidden together,
            // following ShowAllBox.
            if (Owner.ShowAllBox.Checked) { Owner.SessionGrid.Columns[(MainForm.FlowColumn.Protocol).ToString()].Visible = true; Owner.SessionGrid.Columns[(MainForm.FlowColumn.Sub_Proto).ToString()].Visible = true; Owner.SessionGrid.Columns[(MainForm.FlowColumn.Protocol_Certainty).ToString()].Visible = true; }
            else { Owner.SessionGrid.Columns[(MainForm.FlowColumn.Protocol).ToString()].Visible = false; Owner.SessionGrid.Columns[(MainForm.FlowColumn.Sub_Proto).ToString()].Visible = false; Owner.SessionGrid.Columns[(MainForm.FlowColumn.Protocol_Certainty).ToString()].Visible = false; }

            // The Gantt column takes its width from Options only when the setting is on and
            // Options exists; otherwise it is set to zero width and hidden.
            if (Owner.appSettings.ShowGanttChart && Options != null) { Owner.SessionGrid.Columns[(MainForm.FlowColumn.Gantt_Chart).ToString()].Width = Options.Width(); Owner.SessionGrid.Columns[(MainForm.FlowColumn.Gantt_Chart).ToString()].Visible = true; }
            else { Owner.SessionGrid.Columns[(MainForm.FlowColumn.Gantt_Chart).ToString()].Width = 0; Owner.SessionGrid.Columns[(MainForm.FlowColumn.Gantt_Chart).ToString()].Visible = false; }

            // Hostname follows aggregateCheck alone, while Alexa_Domain also needs
            // ShowAlexaDomain, so it is hidden whenever aggregateCheck is off.
            if (Owner.aggregateCheck.Checked) { Owner.SessionGrid.Columns[(MainForm.FlowColumn.Hostname).ToString()].Visible = true; Owner.SessionGrid.Columns[(MainForm.FlowColumn.Alexa_Domain).ToString()].Visible = Owner.appSettings.ShowAlexaDomain; }
            else { Owner.SessionGrid.Columns[(MainForm.FlowColumn.Hostname).ToString()].Visible = false; Owner.SessionGrid.Columns[(MainForm.FlowColumn.Alexa_Domain).ToString()].Visible = false; }

            // ASN and AS_Org are hidden in all three grids only when ShowAsnFor is None; any other
            // target shows them.
            if (Owner.appSettings.ShowAsnFor == AppDataPaths.AsnTarget.None) {Owner.SessionGrid.Columns[(MainForm.FlowColumn.ASN).ToString()].Visible = false; Owner.SessionGrid.Columns[(MainForm.FlowColumn.AS_Org).ToString()].Visible = false;}
            else {Owner.SessionGrid.Columns[(MainForm.FlowColumn.ASN).ToString()].Visible = true; Owner.SessionGrid.Columns[(MainForm.FlowColumn.AS_Org).ToString()].Visible = true;}
            
            if (Owner.appSettings.ShowAsnFor == AppDataPaths.AsnTarget.None) {Owner.PeerGrid.Columns[(MainForm.ServiceColumn.ASN).ToString()].Visible = false; Owner.PeerGrid.Columns[(MainForm.ServiceColumn.AS_Org).ToString()].Visible = false;}
            else {Owner.PeerGrid.Columns[(MainForm.ServiceColumn.ASN).ToString()].Visible = true; Owner.PeerGrid.Columns[(MainForm.ServiceColumn.AS_Org).ToString()].Visible = true;}

            // OS and Country visibility copy their settings directly.
            if (Owner.appSettings.HostsShowOperatingSystem) Owner.HostGrid.Columns[(MainForm.HostColumn.OS).ToString()].Visible = true; else Owner.HostGrid.Columns[(MainForm.HostColumn.OS).ToString()].Visible = false;
            if (Owner.appSettings.HostsShowCountries) Owner.HostGrid.Columns[(MainForm.HostColumn.Country).ToString()].Visible = true; else Owner.HostGrid.Columns[(MainForm.HostColumn.Country).ToString()].Visible = false;
            if (Owner.appSettings.ShowAsnFor == AppDataPaths.AsnTarget.None) {Owner.HostGrid.Columns[(MainForm.HostColumn.ASN).ToString()].Visible = false; Owner.HostGrid.Columns[(MainForm.HostColumn.AS_Org).ToString()].Visible = false;}
            else {Owner.HostGrid.Columns[(MainForm.HostColumn.ASN).ToString()].Visible = true; Owner.HostGrid.Columns[(MainForm.HostColumn.AS_Org).ToString()].Visible = true;}

            // The host grid applies the same aggregateCheck rule, using HostsShowAlexaDomain for
            // its Alexa column.
            if (Owner.aggregateCheck.Checked) { Owner.HostGrid.Columns[(MainForm.HostColumn.Alexa_Domain).ToString()].Visible = Owner.appSettings.HostsShowAlexaDomain; Owner.HostGrid.Columns[(MainForm.HostColumn.Hostname).ToString()].Visible = true; }
            else { Owner.HostGrid.Columns[(MainForm.HostColumn.Alexa_Domain).ToString()].Visible = false; Owner.HostGrid.Columns[(MainForm.HostColumn.Hostname).ToString()].Visible = false; }

            // Reapplies the service grid's filter now that its columns are configured.
            Owner.PeerView.ApplyFilter(true);
            Owner.SessionGrid.Cursor = Cursors.Default;
            Owner.Cursor = Cursors.Default;
            // Restores both cursors and focuses the grid of the active view, then enables the
            // payload search and flow selection menu items.
            Owner.GetActiveView().GetGrid().Select();
            Owner.payloadSearchItem.Enabled = true;
            Owner.selectFlowsMenu.Enabled = true;
        }
    }

    /// <summary>
    /// The click handler reads every field, so all of them must be set before it is raised.
    /// </summary>
    private sealed class CellValueSelector

    {
        /// <summary>
        /// Reference value each cell is compared with; a DBNull value is turned into an empty
        /// string when the handler runs.
        /// </summary>
        public object filterValue;

        public DataGridView grid;

        public int columnIndex;

        public ColumnCompareMode filterMode;

        public MainForm owner;

        /// <summary>
        /// For example, with filterValue 80 (int) and If_Greater_Than, a visible unselected row
        /// holding 443 is collected, one holding 22 is not, and one holding a string is skipped by
        /// the type check; rows already selected are never collected.
        /// </summary>
        internal void OnSelectByValueClick(object @_, EventArgs @__)

        {
            Object cellVal;

            Type val, cvType;

            List<DataGridViewRow> filteredRows;

            val = filterValue.GetType();

            // Normalising DBNull to String.Empty lets an empty-cell filter match empty cells,
            // which receive the same String.Empty below.
            if (val == typeof (DBNull)) { filterValue = String.Empty; val = filterValue.GetType(); }

            filteredRows = new List<DataGridViewRow>();
                    
            foreach (DataGridViewRow row in grid.Rows)
            {
                cellVal = row.Cells[columnIndex].Value;

                // A cell of another type is skipped, except DBNull, which becomes String.Empty so
                // it can still equal an empty filter value.
                cvType = cellVal.GetType(); if (val != cvType) { if (cvType == typeof (DBNull)) { cellVal = String.Empty; } else { continue; } }

                if (row.Visible && !row.Selected)
                {
                    // Equality uses the filter value's Equals, which relies on the types already
                    // matching as arranged above.
                    if (filterMode == ColumnCompareMode.If_Equal) { if (filterValue.Equals(cellVal)) { filteredRows.Add(row); } }
                    else if (cellVal != null && cellVal != (object)String.Empty && cellVal is IComparable)
                    {
                        // Ordering comparisons ignore null and the String.Empty instance, which is
                        // compared by reference, so blanks created from DBNull never count as less
                        // or greater.
                        if (filterMode == ColumnCompareMode.If_Less_Than && (cellVal as IComparable).CompareTo(filterValue) < 0) { filteredRows.Add(row); }
                        else if (filterMode == ColumnCompareMode.If_Greater_Than && (cellVal as IComparable).CompareTo(filterValue) > 0) { filteredRows.Add(row); }
                    }
                }
            }
            // Hands the collected rows to the owner; an empty list is passed as well when nothing
            // matched.
            owner.SelectRows(filteredRows);

        }

    }
}
