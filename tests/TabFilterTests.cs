using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using PacketParser.Packets;
using Xunit;

/// <summary>
/// The window is built behind the licence check and given its handle without Show (see
/// MainWindowTests); captures are opened as Ctrl+O opens them (LoadPaths). The capture has three
/// flows from A: two to B port 80 (one service) and one UDP flow to C port 53.
/// </summary>
public class TabFilterTests
{
    private const string A = "10.0.0.1", B = "10.0.0.2", C = "10.0.0.3";

    [Fact]
    public void TheFilterBoxKeepsOnlyTheMatchingFlowsOfACaptureBeingRead()
    {
        using (MainForm form = Open("udp or port 40001"))
        {
            Assert.Equal(new[] { "40001", "50000" }, ClientPorts(form, false));
        }
    }

    [Fact]
    public void TheTabFilterBarFiltersByExpressionAndHidesInvertsAndUnhidesSelectedRows()
    {
        using (MainForm form = Open(""))
        {
            FilteredGridControl view = Get<FilteredGridControl>(form, "SessionView");
            // Loaded with a caption (the window gives each tab's one), each button names it.
            view.SetCaption("Flows");
            Call<object>(view, "OnLoad", EventArgs.Empty);
            Assert.Equal(new[] { "Delete Selected Flows Entries", "Select All Flows", "Select None Flows", "Row count:" },
                new[] { "tsbDelete", "tsbSelectAll", "tsbSelectNone", "tslCount" }.Select(item => Get<ToolStripItem>(view, item).Text));
            Get<ToolStripComboBox>(view, "tscFilterCombo").Text = "tcp";
            Click(view, "tsbFilterSet");
            Assert.Equal(new[] { "40000", "40001" }, ClientPorts(form, false));
            // A menu entry that joins its filter to the one in the box, and applies it.
            Call<EventHandler>(form, "CreateFilterHandler", "PORT 40001", true, true, view)(null, EventArgs.Empty);
            Assert.Equal(new[] { "40001" }, ClientPorts(form, false));
            Click(view, "tsbFilterClear");
            Assert.Equal(new[] { "40000", "40001", "50000" }, ClientPorts(form, false));

            Get<DataGridView>(form, "SessionGrid").Rows[1].Selected = true;
            Click(view, "tsbDelete");
            Assert.Equal(new[] { "40000", "50000" }, ClientPorts(form, false));
            Click(view, "tsbSelectAll");
            Assert.Equal(new[] { "40001" }, ClientPorts(form, false));
            Click(view, "tsbSelectNone");
            Assert.Equal(new[] { "40000", "40001", "50000" }, ClientPorts(form, false));
        }
    }

    [Fact]
    public void GridMenusSelectFlowsByPortAndShowTheFlowsOfASelectedServiceInTheFlowsTab()
    {
        using (MainForm form = Open(""))
        {
            Call<EventHandler>(form, "CreatePortFilterHandler", 53, IPv4Packet.RFC1700Protocols.UDP)(null, EventArgs.Empty);
            Assert.Equal(new[] { "50000" }, ClientPorts(form, true));

            Get<DataGridView>(form, "SessionGrid").ClearSelection();
            Get<TabControl>(form, "mainTabs").SelectedTab = Get<TabPage>(form, "PeersTab");
            DataGridView services = Get<DataGridView>(form, "PeerGrid");
            services.ClearSelection();
            services.Rows.Cast<DataGridViewRow>().Single(row => row.Cells["Server_Port"].Value.Equals(80)).Selected = true;
            Call<object>(form, "OnShowSelectedPeersFlowsClick", null, EventArgs.Empty);
            Assert.Same(Get<TabPage>(form, "SessionsTab"), Get<TabControl>(form, "mainTabs").SelectedTab);
            Assert.Equal(new[] { "40000", "40001" }, ClientPorts(form, false));
        }
    }

    private static MainForm Open(string filter)
    {
        string path = new CaptureBuilder().Add(0, A, 40000, B, 80, 0x02, 0).Add(0.5, B, 80, A, 40000, 0x12, 0)
            .Add(0.6, A, 40000, B, 80, 0x18, 10).Add(1, A, 40001, B, 80, 0x02, 0).Add(1.5, B, 80, A, 40001, 0x12, 0)
            .Add(1.6, A, 40001, B, 80, 0x18, 10).Add(2, A, 50000, C, 53, null, 12).Add(2.5, C, 53, A, 50000, null, 30).Write();
        MainForm form = new MainForm();
        IntPtr handle = form.Handle;
        // A message box (a filter that fails shows one) is closed, so the test fails rather than hangs.
        System.Windows.Forms.Timer closer = new System.Windows.Forms.Timer { Interval = 50, Enabled = true };
        closer.Tick += (sender, e) => { foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList()) box.Close(); };
        form.Disposed += (sender, e) => closer.Dispose();
        Get<TextBox>(form, "filterBox").Text = filter;
        Call<object>(form, "LoadPaths", new List<string> { path }, true);
        for (DateTime end = DateTime.Now.AddSeconds(30); Get<object>(form, "jobState").ToString() != "Done" && DateTime.Now < end; Thread.Sleep(10))
            Application.DoEvents();
        return form;
    }

    private static IEnumerable<string> ClientPorts(MainForm form, bool selectedOnly) =>
        Get<DataGridView>(form, "SessionGrid").Rows.Cast<DataGridViewRow>().Where(row => row.Selected || !selectedOnly)
            .Select(row => row.Cells["Client_Port"].Value.ToString()).OrderBy(port => port);

    private static void Click(FilteredGridControl view, string button) => Get<ToolStripButton>(view, button).PerformClick();

    private static T Call<T>(object target, string method, params object[] args) =>
        (T)target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.NonPublic).First(m => m.Name == method && m.GetParameters().Length == args.Length).Invoke(target, args);

    private static T Get<T>(object target, string field) => (T)target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
}
