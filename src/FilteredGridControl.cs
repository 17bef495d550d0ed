/*
 * Filters the rows of a caller's DataTable into a DataGridView through three stages, controlled
 * from three tool strips. Initialize stores the table, the grid and a RowMatcher callback, and the
 * strip buttons and keys mostly end in ApplyFilter. ApplyFilter skips numbers found in
 * m_HiddenRows and asks the callback with m_Filter. It then checks m_AutoHiliteFilter and copies
 * the surviving rows into a cloned table. FilterJob.ShowResult binds or refills the grid with that
 * table and sets three progress bars and counters. The two combo boxes are coloured by whether
 * their text parses.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;

public sealed partial class FilteredGridControl : UserControl
{
    // Delegate for evaluating filtering.
    // Return true to include the detail in the output.
    internal delegate bool RowMatcher(FlowFilter filter, DataTable table, int rowIndex);

    /// <summary>
    /// Passed to the RowMatcher on every scan. Only parseFilterText sets it, and only when the
    /// combo text is valid, so invalid text leaves the previous filter in force. It is null until
    /// the first successful parse.
    /// </summary>
    private FlowFilter m_Filter;
    /// <summary>
    /// Second stage, applied only to rows the callback accepted. When null, every such row passes.
    /// </summary>
    private ColumnFilter m_AutoHiliteFilter;
    /// <summary>
    /// Source rows. They are read and cloned here, never changed.
    /// </summary>
    private DataTable m_Data;
    /// <summary>
    /// Grid supplied by the caller; ShowResult either replaces its DataSource or refills the table
    /// it already shows.
    /// </summary>
    private DataGridView m_Viewer;
    private RowMatcher m_FilterDetail;
    private string m_DataLabel;
    /// <summary>
    /// ApplyFilter and InvertExclusions compare these numbers with row positions in m_Data.
    /// ExcludeSelectedRows and CountMatchingRows add first-column values.
    /// </summary>
    private HashSet<int> m_HiddenRows = new HashSet<int>();
    /// <summary>
    /// Turned off by TryApplyFilter while it writes the combo text, so
    /// FilterCombo_SelectedIndexChanged does not run filterSetAction then. It is turned back on
    /// afterwards and whenever the drop-down opens.
    /// </summary>
    private bool m_filterEvents = true;

    #region Designer Generated

    private System.ComponentModel.IContainer components;
    private ToolStrip tsLeft;
    private ToolStrip tsFilter;
    private ToolStripButton tsbDelete;
    private ToolStripButton tsbSelectAll;
    private ToolStripButton tsbSelectNone;
    private ToolStripLabel tslFilter;
    private ToolStripComboBox tscFilterCombo;
    private ToolStripButton tsbFilterSet;
    private ToolStripButton tsbFilterClear;
    private ToolStripSeparator tssFilterSet;
    private ToolStripSeparator tss3;
    private ToolStripSeparator tss4;
    private ToolStripLabel tslAutoHilite;
    private ToolStripComboBox tscAutoHilite;
    private ToolStripButton tsbAutoHiliteSet;
    private ToolStripButton tsbAutoHiliteClear;
    private ToolStrip tsHilite;
    private ToolStripComboBox tscAutoKind;
    private ToolStripSeparator tssCount;
    private ToolStripLabel tslCount;
    private ToolStripLabel tslCountValue;
    private GradientProgressBar m_ExclusionProgress;
    private GradientProgressBar m_FilterProgress;
    private GradientProgressBar m_AutoHiliteProgress;
    private ToolStripLabel tslShowProgress;
    private ToolStripLabel tslFilterProgress;
    private ToolStripLabel tslHiliteProgress;
    private ToolStripSeparator tssHiliteSet;

    public FilteredGridControl()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Places the three strips at y 0, 25 and 50, each 800 by 25, filling the 800 by 75 control,
    /// and wires every handler below. "Select All" and a click on the exclusion bar both call
    /// InvertExclusions. Resize and the TextChanged of two progress labels call LayoutChanged.
    /// </summary>
    private void InitializeComponent()
    {
        System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FilteredGridControl));
        tsLeft = new ToolStrip();
        tsbDelete = new ToolStripButton();
        tss3 = new ToolStripSeparator();
        tsbSelectAll = new ToolStripButton();
        tss4 = new ToolStripSeparator();
        tsbSelectNone = new ToolStripButton();
        m_ExclusionProgress = new GradientProgressBar();
        tssCount = new ToolStripSeparator();
        tslCount = new ToolStripLabel();
        tslCountValue = new ToolStripLabel();
        tslShowProgress = new ToolStripLabel();
        tsFilter = new ToolStrip();
        tslFilter = new ToolStripLabel();
        tscFilterCombo = new ToolStripComboBox();
        tsbFilterSet = new ToolStripButton();
        tssFilterSet = new ToolStripSeparator();
        tsbFilterClear = new ToolStripButton();
        m_FilterProgress = new GradientProgressBar();
        tslFilterProgress = new ToolStripLabel();
        tslAutoHilite = new ToolStripLabel();
        tscAutoHilite = new ToolStripComboBox();
        tsbAutoHiliteSet = new ToolStripButton();
        tsbAutoHiliteClear = new ToolStripButton();
        tsHilite = new ToolStrip();
        tscAutoKind = new ToolStripComboBox();
        tssHiliteSet = new ToolStripSeparator();
        m_AutoHiliteProgress = new GradientProgressBar();
        tslHiliteProgress = new ToolStripLabel();
        tsLeft.SuspendLayout();
        tsFilter.SuspendLayout();
        tsHilite.SuspendLayout();
        SuspendLayout();
        // 
        // tsLeft
        // 
        tsLeft.CanOverflow = false;
        tsLeft.Items.AddRange(new ToolStripItem[] {
        tsbDelete,
        tss3,
        tsbSelectAll,
        tss4,
        tsbSelectNone,
        m_ExclusionProgress,
        tssCount,
        tslCount,
        tslCountValue,
        tslShowProgress});
        tsLeft.Location = new System.Drawing.Point(0, 0);
        tsLeft.Name = "tsLeft";
        tsLeft.Size = new System.Drawing.Size(800, 25);
        tsLeft.TabIndex = 0;
        tsLeft.Text = "toolStrip1";
        // 
        // tsbDelete
        // 
        tsbDelete.DisplayStyle = ToolStripItemDisplayStyle.Text;
        tsbDelete.Image = (System.Drawing.Image)resources.GetObject("tsbDelete.Image");
        tsbDelete.ImageTransparentColor = System.Drawing.Color.Magenta;
        tsbDelete.Name = "tsbDelete";
        tsbDelete.Size = new System.Drawing.Size(114, 22);
        tsbDelete.Text = "Delete Selected";
        tsbDelete.Click += ExcludeSelectedRows;
        // 
        // tss3
        // 
        tss3.Name = "tss3";
        tss3.Size = new System.Drawing.Size(6, 25);
        // 
        // tsbSelectAll
        // 
        tsbSelectAll.DisplayStyle = ToolStripItemDisplayStyle.Text;
        tsbSelectAll.Image = (System.Drawing.Image)resources.GetObject("tsbSelectAll.Image");
        tsbSelectAll.ImageTransparentColor = System.Drawing.Color.Magenta;
        tsbSelectAll.Name = "tsbSelectAll";
        tsbSelectAll.Size = new System.Drawing.Size(80, 22);
        tsbSelectAll.Text = "Select All";
        tsbSelectAll.Click += InvertExclusions;
        // 
        // tss4
        // 
        tss4.Name = "tss4";
        tss4.Size = new System.Drawing.Size(6, 25);
        // 
        // tsbSelectNone
        // 
        tsbSelectNone.DisplayStyle = ToolStripItemDisplayStyle.Text;
        tsbSelectNone.Image = (System.Drawing.Image)resources.GetObject("tsbSelectNone.Image");
        tsbSelectNone.ImageTransparentColor = System.Drawing.Color.Magenta;
        tsbSelectNone.Name = "tsbSelectNone";
        tsbSelectNone.Size = new System.Drawing.Size(88, 22);
        tsbSelectNone.Text = "Select None";
        tsbSelectNone.Click += ClearExclusions;
        // 
        // m_ExclusionProgress
        // 
        m_ExclusionProgress.Alignment = ToolStripItemAlignment.Right;
        m_ExclusionProgress.AutoToolTip = true;
        m_ExclusionProgress.ForeColor = Color.FromArgb(122, 80, 129);
        m_ExclusionProgress.MarqueeAnimationSpeed = 0;
        m_ExclusionProgress.Name = StringTable.aun(-1748547896);
        m_ExclusionProgress.RightToLeft = RightToLeft.Yes;
        m_ExclusionProgress.Size = new System.Drawing.Size(100, 22);
        m_ExclusionProgress.Style = ProgressBarStyle.Continuous;
        m_ExclusionProgress.Click += InvertExclusions;
        // 
        // tssCount
        // 
        tssCount.Name = StringTable.aun(-1748547155);
        tssCount.Size = new System.Drawing.Size(6, 25);
        // 
        // tslCount
        // 
        tslCount.Name = "tslCount";
        tslCount.Size = new System.Drawing.Size(85, 22);
        tslCount.Text = "Row count:";
        // 
        // tslCountValue
        // 
        tslCountValue.Name = "tslCountValue";
        tslCountValue.Size = new System.Drawing.Size(13, 22);
        tslCountValue.Text = "*";
        // 
        // tslShowProgress
        // 
        tslShowProgress.Alignment = ToolStripItemAlignment.Right;
        tslShowProgress.ForeColor = Color.FromArgb(122, 80, 129);
        tslShowProgress.Name = "tslShowProgress";
        tslShowProgress.Size = new System.Drawing.Size(13, 22);
        tslShowProgress.Text = "*";
        // 
        // tsFilter
        // 
        tsFilter.CanOverflow = false;
        tsFilter.Items.AddRange(new ToolStripItem[] {
        tslFilter,
        tscFilterCombo,
        tsbFilterSet,
        tssFilterSet,
        tsbFilterClear,
        m_FilterProgress,
        tslFilterProgress});
        tsFilter.Location = new System.Drawing.Point(0, 25);
        tsFilter.Name = "tsFilter";
        tsFilter.Size = new System.Drawing.Size(800, 25);
        tsFilter.TabIndex = 1;
        tsFilter.Text = "toolStrip2";
        // 
        // tslFilter
        // 
        tslFilter.Name = "tslFilter";
        tslFilter.Size = new System.Drawing.Size(105, 22);
        tslFilter.Text = "Show results for:";
        tslFilter.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
        // 
        // tscFilterCombo
        // 
        tscFilterCombo.AccessibleDescription = "Filter";
        tscFilterCombo.AccessibleName = "Filter";
        tscFilterCombo.Font = new System.Drawing.Font("Segoe UI", 9F);
        tscFilterCombo.Name = "tscFilterCombo";
        tscFilterCombo.Size = new System.Drawing.Size(412, 25);
        tscFilterCombo.DropDown += FilterCombo_DropDown;
        tscFilterCombo.SelectedIndexChanged += FilterCombo_SelectedIndexChanged;
        tscFilterCombo.KeyDown += FilterCombo_KeyDown;
        tscFilterCombo.TextChanged += FilterCombo_TextChanged;
        // 
        // tsbFilterSet
        // 
        tsbFilterSet.DisplayStyle = ToolStripItemDisplayStyle.Text;
        tsbFilterSet.Image = (System.Drawing.Image)resources.GetObject("tsbFilterSet.Image");
        tsbFilterSet.ImageTransparentColor = System.Drawing.Color.Magenta;
        tsbFilterSet.Name = "tsbFilterSet";
        tsbFilterSet.Size = new System.Drawing.Size(38, 22);
        tsbFilterSet.Text = "Go";
        tsbFilterSet.Click += filterSetAction;
        // 
        // tssFilterSet
        // 
        tssFilterSet.Name = "tssFilterSet";
        tssFilterSet.Size = new System.Drawing.Size(6, 25);
        // 
        // tsbFilterClear
        // 
        tsbFilterClear.DisplayStyle = ToolStripItemDisplayStyle.Text;
        tsbFilterClear.Image = (System.Drawing.Image)resources.GetObject("tsbFilterClear.Image");
        tsbFilterClear.ImageTransparentColor = System.Drawing.Color.Magenta;
        tsbFilterClear.Name = "tsbFilterClear";
        tsbFilterClear.Size = new System.Drawing.Size(42, 22);
        tsbFilterClear.Text = "Clear";
        tsbFilterClear.Click += filterClearAction;
        // 
        // m_FilterProgress
        // 
        m_FilterProgress.Alignment = ToolStripItemAlignment.Right;
        m_FilterProgress.AutoToolTip = true;
        m_FilterProgress.ForeColor = Color.FromArgb(122, 80, 129);
        m_FilterProgress.Name = "m_FilterProgress";
        m_FilterProgress.RightToLeft = RightToLeft.Yes;
        m_FilterProgress.Size = new System.Drawing.Size(100, 22);
        m_FilterProgress.Style = ProgressBarStyle.Continuous;
        // 
        // tslFilterProgress
        // 
        tslFilterProgress.Alignment = ToolStripItemAlignment.Right;
        tslFilterProgress.ForeColor = Color.FromArgb(122, 80, 129);
        tslFilterProgress.Name = "tslFilterProgress";
        tslFilterProgress.Size = new System.Drawing.Size(13, 22);
        tslFilterProgress.Text = "*";
        tslFilterProgress.TextChanged += LayoutChanged;
        // 
        // tslAutoHilite
        // 
        tslAutoHilite.Name = "tslAutoHilite";
        tslAutoHilite.Padding = new System.Windows.Forms.Padding(0, 0, 23, 0);
        tslAutoHilite.Size = new System.Drawing.Size(82, 22);
        tslAutoHilite.Text = "Highlight for:";
        tslAutoHilite.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
        // 
        // tscAutoHilite
        // 
        tscAutoHilite.AccessibleDescription = "Hilite";
        tscAutoHilite.AccessibleName = "Hilite";
        tscAutoHilite.Font = new System.Drawing.Font("Segoe UI", 9F);
        tscAutoHilite.Name = "tscAutoHilite";
        tscAutoHilite.Size = new System.Drawing.Size(308, 25);
        tscAutoHilite.KeyDown += HiliteCombo_KeyDown;
        tscAutoHilite.TextChanged += HiliteCombo_TextChanged;
        // 
        // tsbAutoHiliteSet
        // 
        tsbAutoHiliteSet.DisplayStyle = ToolStripItemDisplayStyle.Text;
        tsbAutoHiliteSet.Image = (System.Drawing.Image)resources.GetObject("tsbAutoHiliteSet.Image");
        tsbAutoHiliteSet.ImageTransparentColor = System.Drawing.Color.Magenta;
        tsbAutoHiliteSet.Name = "tsbAutoHiliteSet";
        tsbAutoHiliteSet.Size = new System.Drawing.Size(38, 22);
        tsbAutoHiliteSet.Text = "Go";
        tsbAutoHiliteSet.Click += hiliteSetAction;
        // 
        // tsbAutoHiliteClear
        // 
        tsbAutoHiliteClear.DisplayStyle = ToolStripItemDisplayStyle.Text;
        tsbAutoHiliteClear.Image = (System.Drawing.Image)resources.GetObject("tsbAutoHiliteClear.Image");
        tsbAutoHiliteClear.ImageTransparentColor = System.Drawing.Color.Magenta;
        tsbAutoHiliteClear.Name = "tsbAutoHiliteClear";
        tsbAutoHiliteClear.Size = new System.Drawing.Size(42, 22);
        tsbAutoHiliteClear.Text = "Clear";
        tsbAutoHiliteClear.Click += hiliteClearAction;
        // 
        // tsHilite
        // 
        tsHilite.CanOverflow = false;
        tsHilite.Items.AddRange(new ToolStripItem[] {
        tslAutoHilite,
        tscAutoKind,
        tscAutoHilite,
        tsbAutoHiliteSet,
        tssHiliteSet,
        tsbAutoHiliteClear,
        m_AutoHiliteProgress,
        tslHiliteProgress});
        tsHilite.Location = new System.Drawing.Point(0, 50);
        tsHilite.Name = "tsHilite";
        tsHilite.Size = new System.Drawing.Size(800, 25);
        tsHilite.TabIndex = 2;
        tsHilite.Text = "toolStrip3";
        // 
        // tscAutoKind
        // 
        tscAutoKind.BackColor = System.Drawing.SystemColors.MenuBar;
        tscAutoKind.DropDownStyle = ComboBoxStyle.DropDownList;
        tscAutoKind.Font = new System.Drawing.Font("Segoe UI", 9F);
        tscAutoKind.Name = "tscAutoKind";
        tscAutoKind.Size = new System.Drawing.Size(125, 25);
        tscAutoKind.SelectedIndexChanged += HiliteKind_SelectedIndexChanged;
        // 
        // tssHiliteSet
        // 
        tssHiliteSet.Name = "tssHiliteSet";
        tssHiliteSet.Size = new System.Drawing.Size(6, 25);
        // 
        // m_AutoHiliteProgress
        // 
        m_AutoHiliteProgress.Alignment = ToolStripItemAlignment.Right;
        m_AutoHiliteProgress.AutoToolTip = true;
        m_AutoHiliteProgress.ForeColor = Color.FromArgb(122, 80, 129);
        m_AutoHiliteProgress.Name = "m_AutoHiliteProgress";
        m_AutoHiliteProgress.RightToLeft = RightToLeft.Yes;
        m_AutoHiliteProgress.Size = new System.Drawing.Size(100, 22);
        m_AutoHiliteProgress.Style = ProgressBarStyle.Continuous;
        // 
        // tslHiliteProgress
        // 
        tslHiliteProgress.Alignment = ToolStripItemAlignment.Right;
        tslHiliteProgress.ForeColor = Color.FromArgb(122, 80, 129);
        tslHiliteProgress.Name = "tslHiliteProgress";
        tslHiliteProgress.Size = new System.Drawing.Size(13, 22);
        tslHiliteProgress.Text = "*";
        tslHiliteProgress.TextChanged += LayoutChanged;
        // 
        // DataFilterPanel
        // 
        AutoScaleMode = AutoScaleMode.Inherit;
        AutoSize = true;
        Controls.Add(tsHilite);
        Controls.Add(tsFilter);
        Controls.Add(tsLeft);
        Name = "DataFilterPanel";
        Size = new System.Drawing.Size(800, 75);
        Load += FilteredGridControl_Load;
        Resize += LayoutChanged;
        tsLeft.ResumeLayout(false);
        tsLeft.PerformLayout();
        tsFilter.ResumeLayout(false);
        tsFilter.PerformLayout();
        tsHilite.ResumeLayout(false);
        tsHilite.PerformLayout();
        ResumeLayout(false);
        PerformLayout();
    }

    #endregion

    public string GetCaption()
    {
        return m_DataLabel;
    }

    /// <summary>
    /// The caption is read only in FilteredGridControl_Load, so a caption set after the control
    /// loads leaves the button texts unchanged.
    /// </summary>
    public void SetCaption(string caption)
    {
        m_DataLabel = caption;
    }

    internal FlowFilter GetCurrentFilter()
    {
        return m_Filter;
    }

    public DataGridView GetGrid()
    {
        return m_Viewer;
    }

    /// <summary>
    /// Returns the live set, not a copy; changes made by a caller take effect at the next
    /// ApplyFilter. InvertExclusions replaces the set, so a reference obtained before an inversion
    /// no longer reflects the control.
    /// </summary>
    internal HashSet<int> GetExcludedRows()
    {
        return m_HiddenRows;
    }

    /// <summary>
    /// Must run before any grid action. It subscribes the grid events and stores the callback
    /// before the first ApplyFilter needs it. Calling it again without UnsubscribeGridEvents adds
    /// the handlers a second time.
    /// </summary>
    internal void Initialize(DataTable dataTable, DataGridView dataGridView, RowMatcher filterDetailCallback, string filteredList)
    {
        Name = filteredList;
        m_Data = dataTable;
        m_Viewer = dataGridView;
        SubscribeGridEvents();
        m_FilterDetail = filterDetailCallback;
        // Not a rebuild, so ShowResult binds the new result table instead of refilling whatever
        // the grid already showed.
        ApplyFilter(false);
    }

    internal void SubscribeGridEvents()
    {
        m_Viewer.KeyDown += Grid_KeyDown;
        m_Viewer.SelectionChanged += SelectedRowCountUpdate;
    }

    /// <summary>
    /// Removes the handlers from m_Viewer, which must still be the grid they were added to.
    /// </summary>
    internal void UnsubscribeGridEvents()
    {
        m_Viewer.KeyDown -= Grid_KeyDown;
        m_Viewer.SelectionChanged -= SelectedRowCountUpdate;
    }

    /// <summary>
    /// PrepareView and ShowResult are marshalled to the grid's thread with Invoke when needed,
    /// while the row scan runs on the calling thread. rebuild true lets ShowResult refill the
    /// grid's current table in place; false binds a new one. Any exception from the scan, the
    /// callback or the highlight filter is caught and shown in a message box, so callers never
    /// receive it.
    /// </summary>
    public void ApplyFilter(bool rebuild)
    {
        int row;
        int lastRow;
        FilterJob job;
        FilterContext context = new FilterContext();
        context.Rebuild = rebuild;
        context.Owner = this;
        try
        {
            job = new FilterJob();
            job.Context = context;
            // Sort column and direction are read before the view changes, so ShowResult can
            // restore them after binding a new table.
            job.SortColumn = m_Viewer?.SortedColumn?.Name;
            job.SortDirection = m_Viewer?.SortOrder;
            // Without a grid or data, nothing is scanned or shown.
            if (m_Viewer != null && m_Data != null)
            {
                MethodInvoker method = job.Context.PrepareView;
                if (m_Viewer.InvokeRequired)
                {
                    m_Viewer.Invoke(method);
                }
                else
                {
                    method();
                }
                job.Examined = 0;
                job.Matched = 0;
                job.Imported = 0;
                // DataTable.Clone copies columns and constraints but no rows, so ImportRow below
                // adds copies of the survivors only.
                job.ResultTable = m_Data.Clone();
                lastRow = m_Data.Rows.Count - 1;
                // Example: 10 rows with positions 2 and 7 hidden give Examined 8. If the callback
                // accepts 5 of those and the highlight filter 3, Matched is 5 and Imported 3.
                for (row = 0; row <= lastRow; row++)
                {
                    if (!m_HiddenRows.Contains(row))
                    {
                        job.Examined++;
                        if (m_FilterDetail(m_Filter, m_Data, row))
                        {
                            job.Matched++;
                            try
                            {
                                // Narrows only rows the callback already accepted. For example, a
                                // Regex term whose value cannot be converted to the cell's type
                                // throws here.
                                if (m_AutoHiliteFilter == null || m_AutoHiliteFilter.Matches(m_Data.Rows[row]))
                                {
                                    job.Imported++;
                                    job.ResultTable.ImportRow(m_Data.Rows[row]);
                                }
                            }
                            catch (Exception)
                            {
                                // Resets the highlight box colour before the exception is rethrown
                                // to the outer catch.
                                tscAutoHilite.BackColor = SystemColors.Window;
                                throw;
                            }
                        }
                    }
                }
                MethodInvoker method2 = job.ShowResult;
                if (m_Viewer.InvokeRequired)
                {
                    m_Viewer.Invoke(method2);
                }
                else
                {
                    method2();
                }
            }
        }
        catch (Exception exception)
        {
            MessageBox.Show(exception.Message, StringTable.aun(-1748548512));
        }
    }

    /// <summary>
    /// Casts the first column of each selected row to int and adds it to m_HiddenRows, then
    /// rebuilds. A first column that is not an int throws InvalidCastException, and nothing here
    /// catches it. The grid's Delete key also lands here.
    /// </summary>
    internal void ExcludeSelectedRows(object sender, EventArgs e)
    {
        foreach (object item in m_Viewer.SelectedRows)
        {
            int id = (int)((DataRowView)((DataGridViewRow)item).DataBoundItem).Row.ItemArray[0];
            m_HiddenRows.Add(id);
        }
        ApplyFilter(true);
    }

    /// <summary>
    /// Swaps hidden and shown: the new set holds every position from 0 to the last row that was not
    /// hidden before. Example: 5 rows with {1, 3} hidden become {0, 2, 4}. m_Data must be set
    /// whenever m_Viewer is.
    /// </summary>
    internal void InvertExclusions(object sender, EventArgs e)
    {
        int row;
        if (m_Viewer != null)
        {
            m_Viewer.ClearSelection();
            HashSet<int> hashset = new HashSet<int>();
            int lastRow = m_Data.Rows.Count - 1;
            row = 0;
            while (row <= lastRow)
            {
                if (!m_HiddenRows.Contains(row))
                {
                    hashset.Add(row);
                }
                row = row + 1;
            }
            m_HiddenRows = hashset;
            // Reads the state from the exclusion bar and sets all three bars to its opposite, so
            // each inversion flips their fill direction together.
            bool flag = !m_ExclusionProgress.RightToLeftLayout;
            m_ExclusionProgress.RightToLeftLayout = flag;
            m_FilterProgress.RightToLeftLayout = flag;
            m_AutoHiliteProgress.RightToLeftLayout = flag;
            ApplyFilter(true);
        }
    }

    /// <summary>
    /// Shows every row again; the flow and highlight filters still apply.
    /// </summary>
    internal void ClearExclusions(object sender, EventArgs e)
    {
        m_HiddenRows.Clear();
        ApplyFilter(true);
    }

    /// <summary>
    /// The kind strings added here must stay identical to those compared in ColumnFilter.Matches,
    /// parseHiliteText and HiliteCombo_TextChanged. "(All)" is selected so SelectedItem is never
    /// null once loaded. The caption is appended to the button texts only if it was set before
    /// Load.
    /// </summary>
    private void FilteredGridControl_Load(object sender, EventArgs e)
    {
        tscAutoKind.Items.Clear();
        tscAutoKind.Items.Add("(All)");
        tscAutoKind.Items.Add("1st octet");
        tscAutoKind.Items.Add("# of octets");
        tscAutoKind.Items.Add("IP address");
        tscAutoKind.Items.Add("Regex");
        tscAutoKind.SelectedItem = tscAutoKind.Items[0];
        if (GetCaption() != null && GetCaption().Length > 0)
        {
            tsbSelectAll.Text = "Select All " + GetCaption();
            tsbSelectNone.Text = "Select None " + GetCaption();
            tsbDelete.Text = "Delete Selected " + GetCaption() + " Entries";
        }
    }

    private void Grid_KeyDown(object sender, KeyEventArgs e)
    {
        if (e.KeyCode == Keys.Delete)
        {
            ExcludeSelectedRows(sender, e);
        }
    }

    /// <summary>
    /// Colours the box while typing without filtering. It is white when empty, light green when
    /// FlowFilter accepts the text, and pink otherwise. Clear is disabled only while the text is
    /// invalid.
    /// </summary>
    private void FilterCombo_TextChanged(object sender, EventArgs e)
    {
        if (tscFilterCombo.Text == string.Empty)
        {
            tsbFilterClear.Enabled = true;
            tscFilterCombo.BackColor = Color.White;
            return;
        }
        if (FlowFilter.IsValidFilter(tscFilterCombo.Text))
        {
            tsbFilterClear.Enabled = true;
            tscFilterCombo.BackColor = Color.LightGreen;
            return;
        }
        tsbFilterClear.Enabled = false;
        tscFilterCombo.BackColor = Color.Pink;
    }

    /// <summary>
    /// Enter applies the filter and sets SuppressKeyPress so no KeyPress follows. Escape clears the
    /// box and re-runs the scan.
    /// </summary>
    private void FilterCombo_KeyDown(object sender, KeyEventArgs e)
    {
        if (e.KeyCode == Keys.Return)
        {
            filterSetAction(sender, e);
            e.SuppressKeyPress = true;
        }
        else if (e.KeyCode == Keys.Escape)
        {
            filterClearAction(sender, e);
        }
    }

    private void filterClearAction(object sender, EventArgs e)
    {
        filterClearCoreAction();
        ApplyFilter(true);
    }

    /// <summary>
    /// Empties the box and re-parses it. m_Filter changes only if FlowFilter accepts the empty
    /// text.
    /// </summary>
    private void filterClearCoreAction()
    {
        tscFilterCombo.Text = string.Empty;
        parseFilterText();
    }

    /// <summary>
    /// Invalid text changes nothing here; only its colour from TextChanged shows the problem.
    /// </summary>
    private void filterSetAction(object sender, EventArgs e)
    {
        parseFilterText();
        if (FlowFilter.IsValidFilter(tscFilterCombo.Text))
        {
            ApplyFilter(true);
        }
    }

    internal string GetFilterText()
    {
        return tscFilterCombo.Text;
    }

    /// <summary>
    /// Returns false and leaves the box untouched when the resulting text is invalid. With apply
    /// false, the text is written, but m_Filter and the grid keep their state until a later set
    /// action.
    /// </summary>
    internal bool TryApplyFilter(string filter, bool combine, bool apply)
    {
        string filterText;
        if (combine)
        {
            // With combine, "a" joined with "b" gives "(a) and (b)".
            filterText = "(" + tscFilterCombo.Text + ") and (" + filter + ")";
        }
        else
        {
            filterText = filter;
        }
        if (FlowFilter.IsValidFilter(filterText))
        {
            // Writing Text may select a matching list item and raise SelectedIndexChanged. Turning
            // events off keeps that from running filterSetAction as a second pass.
            m_filterEvents = false;
            tscFilterCombo.Text = filterText;
            if (apply)
            {
                parseFilterText();
                ApplyFilter(true);
            }
            m_filterEvents = true;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Builds m_Filter from the box text through FlowFilter.Parse and adds the text to the
    /// drop-down list once. Invalid text leaves both untouched.
    /// </summary>
    private void parseFilterText()
    {
        if (FlowFilter.IsValidFilter(tscFilterCombo.Text))
        {
            FlowSet flowSet = FlowFilter.Parse(tscFilterCombo.Text);
            m_Filter = new FlowFilter(flowSet);
            if (!tscFilterCombo.Items.Contains(tscFilterCombo.Text))
            {
                tscFilterCombo.Items.Add(tscFilterCombo.Text);
            }
        }
    }

    /// <summary>
    /// Picking a list entry applies it at once, except while TryApplyFilter is writing the text.
    /// </summary>
    private void FilterCombo_SelectedIndexChanged(object sender, EventArgs e)
    {
        if (m_filterEvents)
        {
            filterSetAction(sender, e);
        }
    }

    private void hiliteClearAction(object sender, EventArgs e)
    {
        hiliteClearCoreAction();
        ApplyFilter(true);
    }

    /// <summary>
    /// With m_AutoHiliteFilter null, ApplyFilter passes every row the callback accepts.
    /// </summary>
    private void hiliteClearCoreAction()
    {
        tscAutoHilite.Text = string.Empty;
        m_AutoHiliteFilter = null;
    }

    private void hiliteSetAction(object sender, EventArgs e)
    {
        parseHiliteText();
        ApplyFilter(true);
    }

    /// <summary>
    /// Switches the kind to Regex before parsing, so the text is read as terms. If the kind
    /// actually changes, the SelectedItem assignment raises HiliteKind_SelectedIndexChanged, which
    /// recolours the box.
    /// </summary>
    internal void SetColumnFilter(string pattern)
    {
        tscAutoHilite.Text = pattern;
        tscAutoKind.SelectedItem = "Regex";
        parseHiliteText();
        ApplyFilter(true);
    }

    /// <summary>
    /// Stores a new ColumnFilter built from the box text and the kind's display text, then colours
    /// the box. Empty text gives a filter that passes every row. Regex text is normalized before it
    /// is coloured and added to the drop-down list.
    /// </summary>
    private void parseHiliteText()
    {
        ColumnFilter columnFilter = new ColumnFilter(tscAutoHilite.Text, tscAutoKind.Text, false);
        m_AutoHiliteFilter = columnFilter;
        if (columnFilter.Text == null || columnFilter.Text.Length == 0)
        {
            tscAutoHilite.BackColor = SystemColors.Window;
        }
        else if (tscAutoKind.SelectedItem.Equals("Regex") && !ColumnFilter.IsValid(columnFilter.Text, m_Data))
        {
            tscAutoHilite.BackColor = Color.Pink;
        }
        else
        {
            string normalized;
            if (tscAutoKind.SelectedItem.Equals("Regex"))
            {
                normalized = ColumnFilter.Normalize(columnFilter.Text);
                // Rewrites the box only when normalizing changed it. The recursive call then
                // stores a filter built from the rewritten text.
                if (tscAutoHilite.Text != normalized)
                {
                    tscAutoHilite.Text = normalized;
                    parseHiliteText();
                    return;
                }
            }

            tscAutoHilite.BackColor = Color.LightGreen;
            bool addItem = true;
            // Adds the text to the drop-down list only when no item equals it.
            foreach (object item in tscAutoHilite.Items)
            {
                if (!tscAutoHilite.Text.Equals(item)) continue;
                addItem = false;
                break;
            }

            if (addItem)
            {
                tscAutoHilite.Items.Add(tscAutoHilite.Text);
            }
        }
    }

    /// <summary>
    /// Works like the filter box: Enter applies the highlight, and Escape clears it and rescans.
    /// </summary>
    private void HiliteCombo_KeyDown(object sender, KeyEventArgs e)
    {
        if (e.KeyCode == Keys.Return)
        {
            hiliteSetAction(sender, e);
            e.SuppressKeyPress = true;
        }
        else if (e.KeyCode == Keys.Escape)
        {
            hiliteClearAction(sender, e);
        }
    }

    /// <summary>
    /// Skipped when the grid needs Invoke, so a selection change raised off the UI thread leaves
    /// the previous count shown.
    /// </summary>
    private void SelectedRowCountUpdate(object sender, EventArgs e)
    {
        if (sender is DataGridView && !m_Viewer.InvokeRequired)
        {
            tslCountValue.Text = m_Viewer.SelectedRows.Count.ToString();
        }
    }

    /// <summary>
    /// With reset, all exclusions and both filter boxes are cleared first. Each row's first column
    /// is cast to int and passed to rowFilter; accepted rows are counted and the rest added to
    /// m_HiddenRows. Without reset, existing exclusions are kept. Example: ids 1 to 4 with 2 and 4
    /// accepted returns 2 and hides 1 and 3.
    /// </summary>
    internal int CountMatchingRows(MainForm.FlowFilter rowFilter, bool reset)
    {
        int matching;
        if (reset)
        {
            m_HiddenRows.Clear();
            filterClearCoreAction();
            hiliteClearCoreAction();
        }
        matching = 0;
        foreach (DataRow row in m_Data.Rows)
        {
            int id = (int)row.ItemArray[0];
            if (rowFilter(id))
            {
                matching = matching + 1;
            }
            else if (!m_HiddenRows.Contains(id))
            {
                m_HiddenRows.Add(id);
            }
        }
        ApplyFilter(true);
        return matching;
    }

    /// <summary>
    /// Opening the list turns m_filterEvents on, so a choice from it applies.
    /// </summary>
    private void FilterCombo_DropDown(object sender, EventArgs e)
    {
        m_filterEvents = true;
    }

    /// <summary>
    /// Only Regex text is checked against the table's columns and operator tokens. Any other kind
    /// shows as valid as soon as the box is not empty. Assumes Load has already selected a kind.
    /// </summary>
    private void HiliteCombo_TextChanged(object sender, EventArgs e)
    {
        if (tscAutoHilite.Text == string.Empty)
        {
            tsbAutoHiliteClear.Enabled = true;
            tscAutoHilite.BackColor = Color.White;
        }
        else if (tscAutoKind.SelectedItem.Equals("Regex"))
        {
            if (ColumnFilter.IsValid(tscAutoHilite.Text, m_Data))
            {
                tsbAutoHiliteClear.Enabled = true;
                tscAutoHilite.BackColor = Color.LightGreen;
            }
            else
            {
                tsbAutoHiliteClear.Enabled = false;
                tscAutoHilite.BackColor = Color.Pink;
            }
        }
        else
        {
            tsbAutoHiliteClear.Enabled = true;
            tscAutoHilite.BackColor = Color.LightGreen;
        }
    }

    /// <summary>
    /// Validity depends on the kind, so changing it re-checks the current text.
    /// </summary>
    private void HiliteKind_SelectedIndexChanged(object sender, EventArgs e)
    {
        HiliteCombo_TextChanged(sender, e);
    }

    private void LayoutChanged(object sender, EventArgs e)
    {
        RightJustifyToolstripLabel(tscFilterCombo, 128, 20);
        RightJustifyToolstripLabel(tscAutoHilite, 128, 20);
    }

    /// <summary>
    /// Width starts from the smaller of the strip width and the parent width less the strip margin.
    /// cbar's own width is added back, because the loop subtracts every item including cbar, and
    /// reservedWidth is taken off. Example: 800 + 412 - 20 - 750 (all items with margins) = 442.
    /// The result is raised to at least minItemWidth and at least the measured text width.
    /// </summary>
    private void RightJustifyToolstripLabel(ToolStripItem cbar, int minItemWidth, int reservedWidth)
    {
        ToolStrip toolStrip = cbar.GetCurrentParent();
        int width = Math.Min(toolStrip.Width, toolStrip.Parent.Width - toolStrip.Margin.Horizontal) + cbar.Width - reservedWidth;
        foreach (ToolStripItem current in toolStrip.Items)
        {
            width = width - current.Width;
            width = width - current.Margin.Horizontal;
        }
        if (width < minItemWidth)
        {
            width = minItemWidth;
        }
        if (!string.IsNullOrEmpty(cbar.Text))
        {
            // Disposed in finally, so a failing measurement does not keep the Graphics object
            // alive.
            Graphics graphics = CreateGraphics();
            try
            {
                float textWidth = graphics.MeasureString(cbar.Text, cbar.Font).Width;
                if (width < textWidth)
                {
                    width = (int)Math.Ceiling(textWidth);
                }
            }
            finally
            {
                graphics.Dispose();
            }
        }
        if (cbar.Width != width)
        {
            cbar.Size = new Size(width, cbar.Height);
        }
    }

    /// <summary>
    /// Disposes only the designer container; the grid and table given to Initialize are left to the
    /// caller.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    private sealed partial class FilterContext
    {
        /// <summary>
        /// When true, ShowResult may refill the grid's current table in place.
        /// </summary>
        public bool Rebuild;
        public FilteredGridControl Owner;

        /// <summary>
        /// Marks the view busy while its rows are scanned: wait cursor and "*" in the counters.
        /// </summary>
        internal void PrepareView()
        {
            Owner.Cursor = Cursors.WaitCursor;
            Owner.m_Viewer.Cursor = Cursors.WaitCursor;
            Owner.tslShowProgress.Text = "*";
            Owner.tslFilterProgress.Text = "*";
            Owner.tslHiliteProgress.Text = "*";
        }
    }

    private sealed partial class FilterJob
    {
        /// <summary>
        /// Null when the grid was absent or unsorted; ShowResult treats any direction other than
        /// Descending as ascending.
        /// </summary>
        public SortOrder? SortDirection;
        public string SortColumn;
        /// <summary>
        /// Schema copy of m_Data holding only the rows that passed all stages.
        /// </summary>
        public DataTable ResultTable;
        /// <summary>
        /// Each count is a subset of the one before: rows not hidden, then rows the callback
        /// accepted, then rows also passing the highlight filter.
        /// </summary>
        public int Examined;
        public int Matched;
        public int Imported;
        public FilterContext Context;

        /// <summary>
        /// Shows the result rows. A rebuild refills the table the grid already shows, so column
        /// layout and sort stay; new data is bound afresh and sorted as the grid was sorted before.
        /// The three bars show the rows not hidden, those passing the filter, and those also
        /// passing the highlight filter.
        /// </summary>
        internal void ShowResult()
        {
            FilteredGridControl owner = Context.Owner;
            DataGridView grid = owner.m_Viewer;
            DataTable shown = grid.DataSource as DataTable;
            // Refilling requires the bound table to have as many columns as the result. Otherwise,
            // or when not rebuilding, the result table itself becomes the DataSource.
            if (Context.Rebuild && shown != null && shown.Columns.Count == ResultTable.Columns.Count)
            {
                // BeginLoadData suspends notifications, index maintenance and constraints until
                // EndLoadData, so the refill does not update the grid row by row.
                shown.BeginLoadData();
                shown.Clear();
                foreach (DataRow row in ResultTable.Rows)
                {
                    shown.ImportRow(row);
                }
                shown.EndLoadData();
            }
            else
            {
                grid.DataSource = ResultTable;
                // The new table arrives unsorted, so the saved column is re-sorted by name if it
                // still exists.
                if (SortColumn != null && grid.Columns.Contains(SortColumn))
                {
                    grid.Sort(grid.Columns[SortColumn], SortDirection == SortOrder.Descending ? System.ComponentModel.ListSortDirection.Descending : System.ComponentModel.ListSortDirection.Ascending);
                }
            }
            SetProgress(owner.m_ExclusionProgress, owner.tslShowProgress, Examined, owner.m_Data.Rows.Count);
            SetProgress(owner.m_FilterProgress, owner.tslFilterProgress, Matched, Examined);
            SetProgress(owner.m_AutoHiliteProgress, owner.tslHiliteProgress, Imported, Matched);
            grid.Cursor = Cursors.Default;
            owner.Cursor = Cursors.Default;
        }

        /// <summary>
        /// Maximum is at least 1, so a zero total still gives a valid bar, with value 0 over
        /// maximum 1. The value cannot exceed the total, because each count comes from the stage
        /// before.
        /// </summary>
        private static void SetProgress(GradientProgressBar bar, ToolStripLabel label, int value, int total)
        {
            bar.Maximum = Math.Max(total, 1);
            bar.Value = value;
            label.Text = value.ToString();
        }
    }

    internal sealed partial class ColumnFilter
    {
        /// <summary>
        /// Text as typed or normalized; null or empty passes every row.
        /// </summary>
        public string Text;
        /// <summary>
        /// Compared with "Regex" and "(All)" by exact string. Every other value takes the address
        /// path, where only "1st octet" and "# of octets" are named.
        /// </summary>
        public string Operator;
        /// <summary>
        /// Used only by "(All)" to require whole-cell equality; parseHiliteText always passes
        /// false.
        /// </summary>
        public bool IsExact;

        internal ColumnFilter(string text, string op, bool isExact)
        {
            Text = text;
            Operator = op;
            IsExact = isExact;
        }

        /// <summary>
        /// Each match is one term, whose groups 1, 2 and 3 are read as column name, operator token
        /// and value.
        /// </summary>
        private static readonly Regex TermPattern = new Regex(StringTable.aun(-1748548240));

        /// <summary>
        /// IsValid rejects text naming a token that is not a key here.
        /// </summary>
        private static readonly Dictionary<string, Func<IComparable, object, bool>> OperatorTable = new Dictionary<string, Func<IComparable, object, bool>>()
        {
            { StringTable.aun(-1748548248), new Func<IComparable, object, bool>(OperatorFunctions.Instance.Operator1) },
            { StringTable.aun(-1748548443), new Func<IComparable, object, bool>(OperatorFunctions.Instance.Operator2) },
            { StringTable.aun(-1748548438), new Func<IComparable, object, bool>(OperatorFunctions.Instance.Operator3) },
            { StringTable.aun(-1748548429), new Func<IComparable, object, bool>(OperatorFunctions.Instance.Operator4) },
            { StringTable.aun(-1748548421), new Func<IComparable, object, bool>(OperatorFunctions.Instance.Operator5) },
            { StringTable.aun(-1748548480), new Func<IComparable, object, bool>(OperatorFunctions.Instance.Operator6) },
            { StringTable.aun(-1748548472), new Func<IComparable, object, bool>(OperatorFunctions.Instance.Operator7) }
        };

        /// <summary>
        /// An empty text lets every row through. Regex reads the text as terms; "(All)" looks for
        /// the text in any cell (the whole cell when IsExact); the address kinds compare address
        /// cells by the first octet, by as many octets as the text has, or whole.
        /// </summary>
        internal bool Matches(DataRow row)
        {
            if (string.IsNullOrEmpty(Text))
            {
                return true;
            }
            if (Operator == "Regex")
            {
                // Every term (column, operator token, value) must hold; the value is read as the
                // cell's type.
                foreach (Match term in TermPattern.Matches(Text))
                {
                    object cell = row[term.Groups[1].Value];
                    // The value is converted with the cell type's TypeConverter so CompareTo sees
                    // like types. A value that cannot be converted throws, and ApplyFilter shows
                    // the message. A DBNull or other non-IComparable cell fails the row.
                    if (!(cell is IComparable comparable) || !OperatorTable[term.Groups[2].Value](comparable, System.ComponentModel.TypeDescriptor.GetConverter(cell.GetType()).ConvertFromString(term.Groups[3].Value))) return false;
                }
                // Also reached when the text holds no term, since the loop then never runs.
                return true;
            }
            string[] wanted = Text.Split('.');
            foreach (object cell in row.ItemArray)
            {
                if (Operator == "(All)")
                {
                    // The substring test ignores case; the exact test compares ToString output
                    // case-sensitively.
                    if (IsExact ? cell.ToString() == Text : cell.ToString().IndexOf(Text, StringComparison.OrdinalIgnoreCase) >= 0) return true;
                }
                else if (cell is System.Net.IPAddress)
                {
                    string[] octets = cell.ToString().Split('.');
                    // Example: text "10.1" against cell 10.1.2.3. "1st octet" compares 1 octet and
                    // matches. "# of octets" compares 2 and matches. The remaining kind needs
                    // max(4, 2) = 4 octets, which the text lacks, so it fails.
                    int count = Operator == "1st octet" ? 1 : Operator == "# of octets" ? wanted.Length : Math.Max(octets.Length, wanted.Length);
                    if (octets.Length >= count && wanted.Length >= count && octets.Take(count).SequenceEqual(wanted.Take(count))) return true;
                }
            }
            // Reached when no cell matched, including a row without any IPAddress cell under an
            // address kind.
            return false;
        }

        /// <summary>
        /// Valid when the text holds a term and every term names a column of the table and an
        /// operator token of the table.
        /// </summary>
        internal static bool IsValid(string text, DataTable table)
        {
            // Empty text has no terms and is invalid, which is why HiliteCombo_TextChanged checks
            // for emptiness first.
            MatchCollection terms = TermPattern.Matches(text);
            return terms.Count > 0 && terms.Cast<Match>().All(term => table.Columns.Contains(term.Groups[1].Value) && OperatorTable.ContainsKey(term.Groups[2].Value));
        }

        /// <summary>
        /// Writes each term as its parts joined by single spaces, keeping the text between terms.
        /// </summary>
        internal static string Normalize(string text)
        {
            // Skip(1) drops group 0, the whole term, and empty groups are dropped before joining.
            // The outer Trim removes spaces left at the ends.
            Func<Group, string> value = OperatorFunctions.GroupValue ?? (OperatorFunctions.GroupValue = group => group.Value);
            return TermPattern.Replace(text, term => string.Join(" ", term.Groups.Cast<Group>().Skip(1).Select(value).Where(part => part.Length > 0))).Trim();
        }

        [Serializable]
        internal sealed partial class OperatorFunctions
        {
            public static Func<Group, string> GroupValue;
            /// <summary>
            /// Single instance whose methods the operator table binds once.
            /// </summary>
            public static readonly OperatorFunctions Instance = new OperatorFunctions();

            // Equal, unequal, less, greater, at most, at least, regex match; which token names
            // each is in the hidden operator table.
            internal bool Operator1(IComparable a, object b) => a.CompareTo(b) == 0;
            internal bool Operator2(IComparable a, object b) => a.CompareTo(b) != 0;
            internal bool Operator3(IComparable a, object b) => a.CompareTo(b) < 0;
            internal bool Operator4(IComparable a, object b) => a.CompareTo(b) > 0;
            internal bool Operator5(IComparable a, object b) => a.CompareTo(b) <= 0;
            internal bool Operator6(IComparable a, object b) => a.CompareTo(b) >= 0;
            /// <summary>
            /// The pattern is b's text matched against a's text, so the value converted to the cell
            /// type is turned back into a string here.
            /// </summary>
            internal bool Operator7(IComparable a, object b) => Regex.IsMatch(a.ToString(), b.ToString());
        }
    }
}
