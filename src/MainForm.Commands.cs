/*
 * Event handlers of the main window turn menu clicks, mouse actions and text input into
 * operations. These cover launching captured files in external programs, recording those programs
 * as "open with" entries, building the session grid's right-click filter menu, keeping selection
 * across header sorts, and moving to, selecting or hiding rows in three grids. Most handlers find
 * their target through GetActiveView, which maps the selected tab to a view, or through a tag
 * lookup given the CaptureFile on previewBox. OnColumnHeaderMouseDown saves selected IDs into
 * MarkedIds, PinnedIds and HiddenIds, and OnBindingComplete reads them back after the rebind, so
 * the two act as a pair around each sort. Column 0 of the bound rows holds an integer ID used to
 * find sessions and rows.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using System.Data;
using System;
using System.IO;
using FlowUtils;
using System.Drawing;
using System.Diagnostics;
using System.Collections.Specialized;
using System.Linq;
using System.ComponentModel;

public sealed partial class MainForm : Form {

	/// <summary>
	/// With a null filename the file opens in the program the system associates with it. Otherwise
	/// the program at filename runs with the file's full path wrapped in double quotes as its
	/// argument, so a path with spaces arrives as one argument. A null file, or any exception while
	/// starting, yields null.
	/// </summary>
	public Process StartProcess(CaptureFile file, string filename) {
		if (file != null) {
			try {
				if (filename == null)
					return Process.Start(file.GetFile().FullName);
				else
					return Process.Start(filename, "\"" + file.GetFile().FullName + "\"");
			} catch (Exception ex) {
				// The failure is only reported to the user; the caller just receives null.
				MessageBox.Show(ex.Message);
			}
		}

		return null;
	}

	private void OnPreviewOpenClick(object sender, EventArgs e) {
		CaptureFile fileWrap = null;
		// The file shown in previewBox is passed as the third argument of the tag lookup; if
		// fileWrap ends up null, StartProcess does nothing.
		GeneralUtils.FindControlTag<CaptureFile>(sender as Control, out fileWrap, previewBox.Tag as CaptureFile);
		StartProcess(fileWrap, null);
	}
	private void OnPreviewMouseClick(object sender, MouseEventArgs e) {
		CaptureFile fileWrap = null;
		// A mouse click on the preview follows the same path as the open command.
		GeneralUtils.FindControlTag<CaptureFile>(sender as Control, out fileWrap, previewBox.Tag as CaptureFile);
		StartProcess(fileWrap, null);
	}

	/// <summary>
	/// After the user picks a program, the file is resolved from GridMenu's tag and opened with
	/// that program. The program is recorded through AddRecentFile only when a Process object comes
	/// back with StartInfo set, using StartInfo.FileName as the stored path.
	/// </summary>
	private void OnOpenWithClick(object sender, EventArgs e) {
		if (this.programDialog.ShowDialog() == DialogResult.OK) {
			string fileName = this.programDialog.FileName;
			CaptureFile fileWrap = null;
			GeneralUtils.FindToolStripTag<CaptureFile>(GridMenu, out fileWrap, previewBox.Tag as CaptureFile);
			// File.Exists here checks the chosen program, not the capture file.
			if (fileWrap != null && File.Exists(fileName)) {
				Process p = this.StartProcess(fileWrap, fileName);

				if (p != null) {
					if (p.StartInfo != null) {
						string name = p.StartInfo.FileName;
						this.AddRecentFile(name);
					}
				}
			}
		}
	}
	/// <summary>
	/// Returns false when an openWithMenu item already has filename as its tooltip, or when the
	/// file does not exist. Otherwise it inserts a new item at the top of the menu, adds an
	/// ExternalApplication to appSettings.ExternalApplications unless the list already contains it,
	/// and returns true. The tooltip holds the full path and serves as the duplicate key.
	/// </summary>
	private bool AddRecentFile(string filename) {
		RecentFileContext context = new RecentFileContext();
		context.Owner = this;
		context.FilePath = filename;
		foreach (ToolStripItem item in this.openWithMenu.DropDownItems) {
			// String.Equals compares ordinally and is case-sensitive, so paths differing only in
			// letter case count as different entries.
			if (item != null && item.ToolTipText != null && item.ToolTipText.Equals(filename)) {
				return false;
			}
		}

		if (File.Exists(filename)) {
			// Clicking the new item calls OnSaveClick on the context object, which carries this
			// form and the program path.
			EventHandler ev = new EventHandler(context.OnSaveClick);
			
			AppDataPaths.ExternalApplication m = new AppDataPaths.ExternalApplication() { Filename = filename };
			ToolStripMenuItem tsmi = null;
			// Without an icon the item shows its text only.
			if (m.GetIcon() != null)
				tsmi = new ToolStripMenuItem(m.ToString(), m.GetIcon().ToBitmap(), ev);
			else
				tsmi = new ToolStripMenuItem(m.ToString(), null, ev);
			tsmi.ToolTipText = filename;
			if (!this.openWithMenu.DropDownItems.Contains(tsmi))
				this.openWithMenu.DropDownItems.Insert(0, tsmi);

			// The settings list is created on first use.
			if (appSettings.ExternalApplications == null)
				appSettings.ExternalApplications = new List<AppDataPaths.ExternalApplication>();
			if (!appSettings.ExternalApplications.Contains(m)) {
				appSettings.ExternalApplications.Add(m);
			}
			return true;
		} else {
			return false;
		}
	}

	/// <summary>
	/// The file goes on the clipboard as a file-drop list, so pasting in a file manager copies the
	/// file itself rather than its path text. Nothing happens when no file or path is found.
	/// </summary>
	private void OnCopyFileClick(object sender, EventArgs e) {
		CaptureFile file = null;
		GeneralUtils.FindToolStripItemTag<CaptureFile>(sender as ToolStripItem, out file, previewBox.Tag as CaptureFile);
		if (file != null && file.GetFile() != null && file.GetFile().FullName!=null) {
			string text = file.GetFile().FullName;
			StringCollection sc=new StringCollection();
			sc.Add(text);
			Clipboard.SetFileDropList(sc);
		}
	}

	/// <summary>
	/// A left click on a data row (RowIndex &gt;= 0) only resets the state. A click on the header
	/// row (RowIndex -1) starts a sort. In that case the current selection is saved per grid so
	/// OnBindingComplete can restore it after the rebind.
	/// </summary>
	private void OnColumnHeaderMouseDown(object sender, DataGridViewCellMouseEventArgs e) {
		if (e.Button==MouseButtons.Left&&e.RowIndex >= 0) {
			jobState = JobState.Ready;
			return;
		} else if (e.Button == MouseButtons.Left && e.RowIndex == -1) {
			jobState = JobState.Sorting;
			// Each grid has its own set: SessionGrid uses MarkedIds, HostGrid PinnedIds and
			// PeerGrid HiddenIds. Each set is cleared first, so only rows selected at this click
			// are restored after the sort.
			if (sender == SessionGrid) {
				MarkedIds.Clear();
				foreach (int i in GetSelectedRowIds((DataGridView)sender)) {
					MarkedIds.Add(i);
				}
			} else if(sender==HostGrid) {
				PinnedIds.Clear();
				foreach (int i in GetSelectedRowIds((DataGridView)sender)) {
					PinnedIds.Add(i);
				}
			} else if (sender == PeerGrid) {
				HiddenIds.Clear();
				foreach (int i in GetSelectedRowIds((DataGridView)sender)) {
					HiddenIds.Add(i);
				}
			}
		}
	}
	/// <summary>
	/// Only Reset list changes are handled, which is the rebind a sort causes. The grid's selection
	/// is cleared, then rows whose ID is in that grid's saved set are selected again. For example,
	/// if rows with IDs 4 and 9 were selected before a sort, they are reselected wherever they
	/// land. An empty set leaves the grid with nothing selected.
	/// </summary>
	private void OnBindingComplete(object sender, DataGridViewBindingCompleteEventArgs e) {
		if(sender is DataGridView && e.ListChangedType == ListChangedType.Reset) { 
			DataGridView dg = sender as DataGridView;
			dg.ClearSelection();
			if (dg == SessionGrid) {
				if(MarkedIds.Count>0)
					this.SelectMatchingRows(new FlowFilter(this.MarkedIds.Contains), dg, false);
			} else if (dg == PeerGrid) {
				if (HiddenIds.Count > 0)
					this.SelectMatchingRows(new FlowFilter(this.HiddenIds.Contains), dg, false);
			} else if (dg == HostGrid) {
				if (PinnedIds.Count > 0)
					this.SelectMatchingRows(new FlowFilter(this.PinnedIds.Contains), dg, false);
			}
		}
	}

	/// <summary>
	/// A left click on a SessionGrid cell reads the ID from column 0, uses it as a key into
	/// Sessions, and runs the detail handler right away instead of attaching it to a menu item.
	/// </summary>
	private void OnGridCellMouseUp(object sender, MouseEventArgs e) {
		if (e.Button == MouseButtons.Left) {
			DataGridView.HitTestInfo hti = SessionGrid.HitTest(e.X, e.Y);
			if (hti.Type == DataGridViewHitTestType.Cell) {
				int i = (int)SessionGrid.Rows[hti.RowIndex].Cells[0].Value;
				IFlowListener flow = Sessions[i];
				this.CreateDetailHandler(flow).Invoke(sender, e);
			}
		}
	}

	/// <summary>
	/// Decides whether a cell value gets an "=" filter entry. Null gives false, and any type
	/// outside the listed set gives true. For listed types, Equals on a boxed value needs the same
	/// type, so only a TimeSpan equal to TimeSpan.Zero or a Double equal to 0.0 passes. A float 0
	/// compared with 0.0 returns false, as does any Bitmap or DateTime.
	/// </summary>
	private bool CanFilterValue(object obj) {
		// The set is rebuilt on every call.
		HashSet<Type> notimportant = new HashSet<Type>();
		notimportant.Add(typeof(System.Drawing.Bitmap));
		notimportant.Add(typeof(System.DateTime));
		notimportant.Add(typeof(System.TimeSpan));
		notimportant.Add(typeof(System.Single));
		notimportant.Add(typeof(System.Double));

		if (obj == null)
			return false;
		Type type = obj.GetType();
		if (notimportant.Contains(type)) {
			if (type == typeof(System.TimeSpan)) {
				if (obj.Equals(TimeSpan.Zero))
					return true;
			} else {
				if (obj.Equals(0.0))
					return true;
			}
			return false;
		}
		return true;
	}

	private void AddColumnFilterItems(DataGridView dgFlows, DataGridViewRow row, ToolStripMenuItem tooltip) {
		// Column 0 holds the ID, so the loop starts at column 1. Each cell gets an "=" item when
		// CanFilterValue allows, plus "<" and ">" items when the value is IComparable and not a
		// string. For example, column Port with value 443 gives "Port = 443", "Port < 443" and
		// "Port > 443". A double 3.2 gets only the "<" and ">" items.
		for (int c = 1; c < row.Cells.Count; c++) {
			object o = row.Cells[c].Value;
			if (CanFilterValue(o)) {
				tooltip.DropDownItems.Add(dgFlows.Columns[c].Name + " = " + (o == null ? null : o.ToString()), null, this.CreateCellFilterHandler(dgFlows, c, o, ColumnCompareMode.If_Equal));
			}
			if (o is IComparable && !(o is String)) {
				tooltip.DropDownItems.Add(dgFlows.Columns[c].Name + " < " + (o == null ? null : o.ToString()), null, this.CreateCellFilterHandler(dgFlows, c, o, ColumnCompareMode.If_Less_Than));
				tooltip.DropDownItems.Add(dgFlows.Columns[c].Name + " > " + (o == null ? null : o.ToString()), null, this.CreateCellFilterHandler(dgFlows, c, o, ColumnCompareMode.If_Greater_Than));
			}
		}
	}
	/// <summary>
	/// The submenu is added to menu before it is filled and is also returned. Unlike
	/// AddColumnFilterItems, each entry's click goes to a ColumnFilterItem or ColumnSortItem object
	/// that stores the entry's label in its path fields.
	/// </summary>
	private ToolStripMenuItem BuildRowFilterMenu(ContextMenuStrip menu, DataGridViewRow row) {
		ToolStripMenuItem context = new ToolStripMenuItem("Filter add 3 -> 4");
		menu.Items.Add(context);

		object value;
		DataGridView dg = row.DataGridView;
		for (int c = 1; c < row.Cells.Count; c++) {
			value = row.Cells[c].Value;
			if (CanFilterValue(value)) {
				ColumnFilterItem equalsItem = new ColumnFilterItem();
				equalsItem.Owner = this;
				equalsItem.Path = dg.Columns[c].Name + " = " + (value == null ? null : value.ToString());
				context.DropDownItems.Add(equalsItem.Path, null, new EventHandler(equalsItem.OnOpenPathClick));
			}
			// One ColumnSortItem backs both entries: OnFirstOpenClick handles "<" and
			// OnSecondOpenClick handles ">".
			if (value is IComparable && !(value is String)) {
				ColumnSortItem rangeItem = new ColumnSortItem();
				rangeItem.Owner = this;
				rangeItem.FirstPath = dg.Columns[c].Name + " < " + (value == null ? null : value.ToString());
				context.DropDownItems.Add(rangeItem.FirstPath, null, new EventHandler(rangeItem.OnFirstOpenClick));
				rangeItem.SecondPath = dg.Columns[c].Name + " > " + (value == null ? null : value.ToString());
				context.DropDownItems.Add(rangeItem.SecondPath, null, new EventHandler(rangeItem.OnSecondOpenClick));
			}
		}
		return context;
	}

	/// <summary>
	/// flowGridMenu is cleared and rebuilt on every right click, so no entries carry over from the
	/// previous click. The flow-specific part appears only when a cell is hit.
	/// </summary>
	private void OnGridRightClick(object sender, MouseEventArgs e) {
		if (e.Button == MouseButtons.Right) {
			DataGridView.HitTestInfo hti = SessionGrid.HitTest(e.X, e.Y);
			flowGridMenu.Items.Clear();
			if (hti.Type == DataGridViewHitTestType.Cell) {
				DataGridViewRow row = SessionGrid.Rows[hti.RowIndex];
				int i = (int)row.Cells[0].Value;
				IFlowListener flow = Sessions[i];
				flowGridMenu.Items.Add("Flow Details", null, this.CreateDetailHandler(flow));
				flowGridMenu.Items.Add(new ToolStripSeparator());
				ToolStripMenuItem srcToDst = new ToolStripMenuItem("Src -> Dst"), dstToSrc = new ToolStripMenuItem("Dst -> Src");
				flowGridMenu.Items.Add(srcToDst);
				flowGridMenu.Items.Add(dstToSrc);

				// Both direction submenus list the same labels; their handlers differ only in the
				// third argument, true for "Src -> Dst" and false for "Dst -> Src". IP and PORT
				// entries pass false as the second argument.
				srcToDst.DropDownItems.Add("IP " + flow.FiveTuple.EndPointSmall.Address.ToString(), null, this.CreateFilterHandler("IP " + flow.FiveTuple.EndPointSmall.Address.ToString(), false, true, SessionView));
				srcToDst.DropDownItems.Add("IP " + flow.FiveTuple.EndPointBig.Address.ToString(), null, this.CreateFilterHandler("IP " + flow.FiveTuple.EndPointBig.Address.ToString(), false, true, SessionView));

				srcToDst.DropDownItems.Add("PORT " + flow.FiveTuple.EndPointSmall.Port, null, this.CreateFilterHandler("PORT " + flow.FiveTuple.EndPointSmall.Port, false, true, SessionView));
				srcToDst.DropDownItems.Add("PORT " + flow.FiveTuple.EndPointBig.Port, null, this.CreateFilterHandler("PORT " + flow.FiveTuple.EndPointBig.Port, false, true, SessionView));

				// ServerName entries appear only when SessionView already has filter text. Their
				// label reads "ServerName", but the filter string passed starts with
				// "NOTservername", and true is passed as the second argument.
				if(SessionView.GetFilterText().Length > 0) {
					srcToDst.DropDownItems.Add("ServerName " + flow.FiveTuple.EndPointSmall.Address.ToString(), null, this.CreateFilterHandler("NOTservername HOST " + flow.FiveTuple.EndPointSmall.Address.ToString(), true, true, SessionView));
					srcToDst.DropDownItems.Add("ServerName " + flow.FiveTuple.EndPointBig.Address.ToString(), null, this.CreateFilterHandler("NOTservername HOST " + flow.FiveTuple.EndPointBig.Address.ToString(), true, true, SessionView));
					srcToDst.DropDownItems.Add("ServerName PORT " + flow.FiveTuple.EndPointSmall.Port, null, this.CreateFilterHandler("NOTservername PORT " + flow.FiveTuple.EndPointSmall.Port, true, true, SessionView));
					srcToDst.DropDownItems.Add("ServerName PORT " + flow.FiveTuple.EndPointBig.Port, null, this.CreateFilterHandler("NOTservername PORT " + flow.FiveTuple.EndPointBig.Port, true, true, SessionView));
				}

				dstToSrc.DropDownItems.Add("IP " + flow.FiveTuple.EndPointSmall.Address.ToString(), null, this.CreateFilterHandler("IP " + flow.FiveTuple.EndPointSmall.Address.ToString(), false, false, SessionView));
				dstToSrc.DropDownItems.Add("IP " + flow.FiveTuple.EndPointBig.Address.ToString(), null, this.CreateFilterHandler("IP " + flow.FiveTuple.EndPointBig.Address.ToString(), false, false, SessionView));

				dstToSrc.DropDownItems.Add("PORT " + flow.FiveTuple.EndPointSmall.Port, null, this.CreateFilterHandler("PORT " + flow.FiveTuple.EndPointSmall.Port, false, false, SessionView));
				dstToSrc.DropDownItems.Add("PORT " + flow.FiveTuple.EndPointBig.Port, null, this.CreateFilterHandler("PORT " + flow.FiveTuple.EndPointBig.Port, false, false, SessionView));

				if (SessionView.GetFilterText().Length > 0) {
					dstToSrc.DropDownItems.Add("ServerName " + flow.FiveTuple.EndPointSmall.Address.ToString(), null, this.CreateFilterHandler("NOTservername HOST " + flow.FiveTuple.EndPointSmall.Address.ToString(), true, false, SessionView));
					dstToSrc.DropDownItems.Add("ServerName " + flow.FiveTuple.EndPointBig.Address.ToString(), null, this.CreateFilterHandler("NOTservername HOST " + flow.FiveTuple.EndPointBig.Address.ToString(), true, false, SessionView));
					dstToSrc.DropDownItems.Add("ServerName PORT " + flow.FiveTuple.EndPointSmall.Port, null, this.CreateFilterHandler("NOTservername PORT " + flow.FiveTuple.EndPointSmall.Port, true, false, SessionView));
					dstToSrc.DropDownItems.Add("ServerName PORT " + flow.FiveTuple.EndPointBig.Port, null, this.CreateFilterHandler("NOTservername PORT " + flow.FiveTuple.EndPointBig.Port, true, false, SessionView));
				}

				// The row filter submenu is appended at this point, after the direction submenus.
				BuildRowFilterMenu(flowGridMenu, row);
				flowGridMenu.Items.Add(new ToolStripSeparator());
				flowGridMenu.Items.Add(new ToolStripMenuItem("Select all", null, this.OnSelectAllFlowsClick, (Keys.Control | Keys.A)));
				// Address entries take the endpoint address; port entries also carry the protocol,
				// labelled as protocol, colon, port.
				flowGridMenu.Items.Add("Filter speicfic " + flow.FiveTuple.EndPointSmall.Address.ToString(), null, this.CreateAddressFilterHandler(flow.FiveTuple.EndPointSmall.Address));

				flowGridMenu.Items.Add("Filter speicfic " + flow.FiveTuple.EndPointBig.Address.ToString(), null, this.CreateAddressFilterHandler(flow.FiveTuple.EndPointBig.Address));
				flowGridMenu.Items.Add("Filter speicfic " + flow.FiveTuple.Protocol + ":" + flow.FiveTuple.EndPointSmall.Port, null, this.CreatePortFilterHandler(flow.FiveTuple.EndPointSmall.Port, flow.FiveTuple.Protocol));
				flowGridMenu.Items.Add("Filter speicfic " + flow.FiveTuple.Protocol + ":" + flow.FiveTuple.EndPointBig.Port, null, this.CreatePortFilterHandler(flow.FiveTuple.EndPointBig.Port, flow.FiveTuple.Protocol));

				ToolStripMenuItem deselect = new ToolStripMenuItem("Deselect by Value");
				flowGridMenu.Items.Add(deselect);
				// "Deselect by Value" reuses AddColumnFilterItems, so each of its entries is built
				// with CreateCellFilterHandler on SessionGrid.
				AddColumnFilterItems(SessionGrid, row, deselect);
				ToolStripMenuItem tcpFlags = new ToolStripMenuItem("TCP-Flags");
				flowGridMenu.Items.Add(tcpFlags);
				// Each flag gets two entries: the flag's bit as the first argument with 0 second,
				// and its NOT form with the bit as the second argument. The bits are the standard
				// TCP header flags: FIN 0x01, SYN 0x02, RST 0x04, PSH 0x08, ACK 0x10.
				tcpFlags.DropDownItems.Add("ACK", null, CreateFlagFilterHandler(0x10, 0));
				tcpFlags.DropDownItems.Add("NOTACK", null, CreateFlagFilterHandler(0, 0x10));
				
				tcpFlags.DropDownItems.Add("PSH", null, CreateFlagFilterHandler(0x8, 0));
				tcpFlags.DropDownItems.Add("NOTPSH", null, CreateFlagFilterHandler(0, 0x8));
				
				tcpFlags.DropDownItems.Add("RST", null, CreateFlagFilterHandler(0x4, 0));
				tcpFlags.DropDownItems.Add("NOTRST", null, CreateFlagFilterHandler(0, 0x4));
				
				tcpFlags.DropDownItems.Add("SYN", null, CreateFlagFilterHandler(0x02, 0));
				tcpFlags.DropDownItems.Add("NOTSYN", null, CreateFlagFilterHandler(0, 0x02));
				
				tcpFlags.DropDownItems.Add("FIN", null, CreateFlagFilterHandler(0x1, 0));
				tcpFlags.DropDownItems.Add("NOTFIN", null, CreateFlagFilterHandler(0, 0x1));
				// The last entry is labelled with the flow's flags as text and passes the whole
				// raw flag byte as the first argument.
				PacketParser.Packets.TcpPacket.Flags f = flow.Flags;
				tcpFlags.DropDownItems.Add(f.ToString(), null, CreateFlagFilterHandler(flow.FlagsRaw, (byte)0));

				flowGridMenu.Items.Add(new ToolStripSeparator());
				// These entries are added disabled. With a null address the ?. operator leaves the
				// label ending after "for ".
				MenuHelper.DisableItem(flowGridMenu.Items.Add("Filter event for " + flow.FiveTuple.EndPointSmall.Address?.ToString()));
				MenuHelper.DisableItem(flowGridMenu.Items.Add("Filter event for " + flow.FiveTuple.EndPointBig.Address?.ToString()));
				// The Hostname cell may hold several names separated by commas; each trimmed part
				// gets its own disabled entry. For example, "web1, web2" gives two entries.
				string hostname = row.Cells[FlowColumn.Hostname.ToString()].Value as string;
				if(hostname!=null && hostname.Length > 0) { 
					foreach (String hostnamePart in hostname.Split(',')) {
						MenuHelper.DisableItem(flowGridMenu.Items.Add("Filter event for " + hostnamePart.Trim()));
					}
				}
			}
			// The common items are appended even when no cell was hit, as long as SessionGrid has
			// selected cells.
			if(SessionGrid.SelectedCells.Count > 0) {
				this.AddCommonMenuItems(flowGridMenu, true);
			}
		}
	}

	/// <summary>
	/// The shared items are the form's own menu item objects. A ToolStripItem belongs to one strip
	/// at a time, so adding them here moves them from wherever they were. With splitter true, a
	/// separator goes first.
	/// </summary>
	private void AddCommonMenuItems(ContextMenuStrip menu, bool splitter ) {
		if(splitter)
			menu.Items.Add(new ToolStripSeparator());
		menu.Items.Add(copyRowsMenuItem);
		menu.Items.Add(invertSelectionMenuItem);
		menu.Items.Add(clearSelectionMenuItem);
		menu.Items.Add(hideRowsMenuItem);
	}

	/// <summary>
	/// The capture file cache is cleared before ClearAll() runs during shutdown.
	/// </summary>
	private void OnFormClosing(object sender, FormClosingEventArgs e) {
		CaptureFile.ClearCache();
		ClearAll();
	}

	private void OnCloseClick(object sender, EventArgs e) {
		Close();
	}

	/// <summary>
	/// Shows a fixed notice text.
	/// </summary>
	private void OnAboutClick(object sender, EventArgs e) {
		MessageBox.Show("This software is opensource and can be found on https://github.com/mikweb123456/NetAnalyzer\nNote that there is no Assosiation between the authors and any commercial entity mentioned");
	}
	
	/// <summary>
	/// Shows the same fixed notice as the about command.
	/// </summary>
	private void OnContactClick(object sender, EventArgs e) {
		MessageBox.Show("This software is opensource and can be found on https://github.com/mikweb123456/NetAnalyzer\nNote that there is no Assosiation between the authors and any commercial entity mentioned");
	}

	/// <summary>
	/// Opens an independent second MainForm with its own state.
	/// </summary>
	private void OnOpenNewWindowClick(object sender, EventArgs e) {
		MainForm multiAn = new MainForm();
		multiAn.Show();
	}

	/// <summary>
	/// Element 0 of the command-line array is the program path, so only the later arguments are
	/// passed to LoadPaths, and only when at least one exists.
	/// </summary>
	private void OnLoadArgsClick(object sender, EventArgs e) {
		String[] args = Environment.GetCommandLineArgs();
		if(args.Length > 1) {
			List<string> param = new List<string>(args.Skip(1));
			LoadPaths(param, true);
		}
	}

	/// <summary>
	/// Checking ShowAllBox shows the notice and unchecks it again. The resulting change event
	/// re-enters this handler with Checked false, so it stops there.
	/// </summary>
	private void OnNotifyCheckChanged(object sender, EventArgs e) {
		if(ShowAllBox.Checked) {
			MessageBox.Show("This software is opensource and can be found on https://github.com/mikweb123456/NetAnalyzer\nNote that there is no Assosiation between the authors and any commercial entity mentioned");
			ShowAllBox.Checked = false;
		}
	}

	/// <summary>
	/// All three grids are cleared regardless of the selected tab.
	/// </summary>
	private void OnClearSelectionClick(object sender, EventArgs e) {
		this.SessionGrid.ClearSelection();
		this.PeerGrid.ClearSelection();
		this.HostGrid.ClearSelection();
	}

	/// <summary>
	/// Entering the box selects its whole text, so typing replaces it.
	/// </summary>
	private void OnAddressBoxEnter(object sender, EventArgs e) {
		this.addressBox.Select(0, this.addressBox.Text.Length);
	}

	/// <summary>
	/// The box turns light green when Uri.IsWellFormedUriString accepts the text as a relative or
	/// absolute URI, and light pink otherwise. The color is written only when it changes.
	/// </summary>
	private void OnAddressTextChanged(object sender, EventArgs e) {
		Color shouldBe;
		if (Uri.IsWellFormedUriString(this.addressBox.Text, UriKind.RelativeOrAbsolute))
			shouldBe = Color.LightGreen;
		else
			shouldBe = Color.LightPink;
		if (this.addressBox.BackColor != shouldBe)
			this.addressBox.BackColor = shouldBe;
	}

	/// <summary>
	/// Enter starts an analysis of the box text as a single path; Handled stops further processing
	/// of the key.
	/// </summary>
	private void OnAddressKeyDown(object sender, KeyEventArgs e) {
		if(e.KeyCode == Keys.Return || e.KeyCode == Keys.Return) {
			this.StartAnalysis(new string[] { this.addressBox.Text});
			e.Handled = true;
		}
	}

	private void OnGoToRowClick(object sender, EventArgs e) {
		FilteredGridControl view = GetActiveView();
		if (view.GetGrid() != null) {
			// The highest ID in column 0 of the visible rows becomes the upper bound of the dialog's
			// range, which starts at 0. Nothing happens when no row is visible.
			int lastrow = view.GetGrid().Rows.GetLastRow(DataGridViewElementStates.Visible);
			if (lastrow >= 0) {

				// The ID is read through DataBoundItem as a DataRowView, so the grid must be bound
				// to DataView rows. For example, visible IDs 3, 7 and 12 give a range of 0 to 12.
				int id = view.GetGrid().Rows.Cast<DataGridViewRow>().Where(row => row.Visible).Max(row => (int)(row.DataBoundItem as DataRowView).Row.ItemArray[0]);

				NumericInputDialog goToForm = new NumericInputDialog(0, id, "Move to " + view.Name, "Please enter the ID of the " + view.Name + " to move to!");
				if (goToForm.ShowDialog(this) == DialogResult.OK) {
					view.GetGrid().ClearSelection();
					// An ID with no visible row leaves the selection cleared, but the grid still
					// receives focus.
					int newID = (int)goToForm.GetValue();
					DataGridViewRow row = FindRowById(newID, view.GetGrid());
					if (row != null) {
						row.Selected = true;
						// The grid scrolls only when the found row is off screen, putting it at
						// the top.
						if (!row.Displayed) {
							view.GetGrid().FirstDisplayedScrollingRowIndex = row.Index;
						}
					}
					view.GetGrid().Focus();
				}
			}
		}
	}

	/// <summary>
	/// Linear scan returning the first visible row whose ID matches. Hidden rows are skipped, and
	/// null is returned when none matches.
	/// </summary>
	private DataGridViewRow FindRowById(int id, DataGridView grid) {
		foreach (DataGridViewRow row in grid.Rows) {
			if (row.Visible && (int)(row.DataBoundItem as DataRowView).Row.ItemArray[0] == id)
				return row;
		}
		return null;
	}

	private void OnFocusGridClick(object sender, EventArgs e) {
		FilteredGridControl dgv = GetActiveView();
		if (dgv != null && dgv.GetGrid() != null) {
			// Select gives the grid keyboard focus.
			dgv.GetGrid().Select();
		}
	}

	/// <summary>
	/// Each item's Tag holds a file path. Missing files are reported one message box at a time and
	/// removed, while the existing paths, deduplicated by the HashSet, are reanalysed. Removal
	/// waits until after the scan because changing Items inside its foreach would throw. An empty
	/// list starts an analysis with no files.
	/// </summary>
	private void OnRemoveMissingFilesClick(object sender, EventArgs e) {
		HashSet<string> files = new HashSet<string>();
		List<ListViewItem> itemsToRemove = new List<ListViewItem>();
		foreach (ListViewItem item in SummaryList.Items) {
			string filename = (string)item.Tag;
			if(File.Exists(filename)) {
				files.Add(filename);
			} else {
				itemsToRemove.Add(item);
			}
		}

		foreach(ListViewItem item in itemsToRemove) {
			MessageBox.Show((item.Tag as string) + " was not found in the filesystem, so it will be deleted from the list", "File not found", MessageBoxButtons.OK);
			SummaryList.Items.Remove(item);
		}

		StartAnalysis(files);
	}

	/// <summary>
	/// Forwards to the active view's row exclusion.
	/// </summary>
	private void OnHideSelectedRowsClick(object sender, EventArgs e) {
		GetActiveView().ExcludeSelectedRows(sender, e);
	}

	/// <summary>
	/// Clone copies only the schema; ImportRow copies each row's values and state into the new,
	/// independent table.
	/// </summary>
	private DataTable CopyTable(DataTable dt) {
		DataTable ret = dt.Clone();
		foreach(DataRow row in dt.Rows) {
			ret.ImportRow(row);
		}
		return ret;
	}

	/// <summary>
	/// Keeps the rows whose position is in rowindicesInQu, in table order, and collects every other
	/// position in doNotFormat. For example, five rows with indices {1, 3} give rows 1 and 3 in ret
	/// and doNotFormat = [0, 2, 4]. Contains on an IList is linear, so the cost grows with rows
	/// times indices.
	/// </summary>
	private DataTable FilterTableRows(DataTable tmp, IList<int> rowindicesInQu, out List<int> doNotFormat) {
		DataTable ret = tmp.Clone();
		doNotFormat = new List<int>();
		for (int i = 0; i < tmp.Rows.Count; i++) {
			if (rowindicesInQu.Contains(i)) {
				ret.ImportRow(tmp.Rows[i]);
			} else
				doNotFormat.Add(i);
		}
		return ret;
	}

	/// <summary>
	/// Returns null when the selected tab is none of the three.
	/// </summary>
	private FilteredGridControl GetActiveView() {
		if(mainTabs.SelectedTab== SessionsTab) {
			return SessionView;
		} else if(mainTabs.SelectedTab == PeersTab) { 
			return PeerView;
		} else if(mainTabs.SelectedTab==HostsTab) {
			return HostView;
		}
		return null;
	}
	/// <summary>
	/// Runs only when sessions exist. The dialog receives Sessions, flowFilter and the active
	/// view's current filter. On OK the job state returns to Ready, the grid's selection is
	/// cleared, and flows are selected from the dialog's snapshot and its match-all flag.
	/// </summary>
	private void OnFlowDialogClick(object sender, EventArgs e) {
		if(Sessions != null && Sessions.Count > 0) {
				global::FlowFilter notNeeded = null;
				FilteredGridControl dgav = GetActiveView();
				if (dgav != null)
					notNeeded = dgav.GetCurrentFilter();
				PayloadEncoderForm filterForm = new PayloadEncoderForm(Sessions, flowFilter, notNeeded);
				if (filterForm.ShowDialog(this) == DialogResult.OK) {
					this.jobState = JobState.Ready;
					dgav.GetGrid().ClearSelection();
					this.SelectFlowsByTimestamps(filterForm.SnapshotFlows(), filterForm.MatchAll());
				}
		}
	}

	private void OnHideSelectedRowsMenuClick(object sender, EventArgs e) {
		GetActiveView().ExcludeSelectedRows(sender, e);
	}

	private void OnImportFileClick(object sender, EventArgs e) {
		FileImportState importState = new FileImportState();
		importState.Owner = this;
		ExtractForm form = new ExtractForm();
		if (form.openFileDialog.ShowDialog() == DialogResult.OK) {
			// Only the first chosen file is checked against the size limit. Returning early leaves
			// the current analysis untouched, because ClearAll() runs only after the check passes.
			if (!this.CheckSizeLimit(new FileInfo(form.openFileDialog.FileNames[0]).Length, null)) {
				return;
			}
			// The first chosen file becomes the dialog's input path before the dialog opens.
			form.SetInputPath(form.openFileDialog.FileNames[0]);
			this.ClearAll();
			// OK loads the dialog's output path through importState.LoadNames; No runs the
			// import-aborted callback; any other result does nothing further, though ClearAll has
			// already run.
			DialogResult drg = form.ShowDialog(this);
			if (drg == DialogResult.OK) {
				importState.Names = new string[] { form.GetOutputPath() };
				// Invoke runs the delegate synchronously on the UI thread, which here is the
				// current thread.
				this.Invoke(new Action(importState.LoadNames));
			} else if (drg == DialogResult.No) {
				this.Invoke(new Action(ComparerHolder.Instance.OnImportAborted));
			}
			form.Dispose();
		}
	}

	private void OnVersionClick(object sender, EventArgs e) {
		// Shows the same fixed notice as the about command.
		MessageBox.Show("This software is opensource and can be found on https://github.com/mikweb123456/NetAnalyzer\nNote that there is no Assosiation between the authors and any commercial entity mentioned");
	}

	private void OnOpenClick(object sender, EventArgs e) {
		if (this.OpenDialog.ShowDialog() == DialogResult.OK) {
			// All files chosen in the dialog are analysed together.
			this.StartAnalysis(this.OpenDialog.FileNames);
		}
	}

	/// <summary>
	/// Inverts the selection of the grid on the selected tab; any other tab does nothing.
	/// </summary>
	private void OnInvertSelectionClick(object sender, EventArgs e) {
		if (this.mainTabs.SelectedTab == SessionsTab) {
			this.InvertSelection(SessionGrid);
		} else if(this.mainTabs.SelectedTab == PeersTab) {
			this.InvertSelection(PeerGrid);
		} else if(this.mainTabs.SelectedTab==HostsTab) {
			this.InvertSelection(HostGrid);
		}
	}

	private void OnSearchEnter(object sender, EventArgs e) {
		// "Enter filter" is the placeholder text; selecting it lets typing replace it.
		if (this.filterBox.Text == "Enter filter") {
			this.filterBox.SelectAll();
		}
	}

	/// <summary>
	/// The box is white when empty or showing the placeholder, light green when
	/// FlowFilter.IsValidFilter accepts the text, and pink otherwise. In the first two cases a hint
	/// shows for 3000 ms at the box's right edge while the summary list has files.
	/// </summary>
	private void OnSearchTextChanged(object sender, EventArgs e) {
		if (this.filterBox.Text == String.Empty || filterBox.Text == "Enter filter") {
			this.filterBox.BackColor = Color.White;
			if (SummaryList.Items.Count > 0)
				hintToolTip.Show("The filter is applied to files loaded from the list", filterBox, filterBox.Width, 0, 3000);
		} else if(global::FlowFilter.IsValidFilter(this.filterBox.Text)) {
			this.filterBox.BackColor = Color.LightGreen;
			if (SummaryList.Items.Count > 0)
				hintToolTip.Show("The filter is applied to files loaded from the list", filterBox, filterBox.Width, 0, 3000);
		} else {
			this.filterBox.BackColor = Color.Pink;
		}
	}

	/// <summary>
	/// Forwards to the active view to clear its exclusions.
	/// </summary>
	private void OnUnhideAllRowsClick(object sender, EventArgs e) {
		GetActiveView().ClearExclusions(sender, e);
	}

	/// <summary>
	/// Forwards to the active view to invert its exclusions.
	/// </summary>
	private void OnInvertHiddenRowsClick(object sender, EventArgs e) {
		GetActiveView().InvertExclusions(sender, e);
	}

	/// <summary>
	/// Each step multiplies SessionGrid's font size by 1.1 and the decrease divides by 1.1, so one
	/// step up and one step down return to the same size apart from float rounding. For example, 10
	/// becomes 11, then 10 again.
	/// </summary>
	private void OnFontIncreaseClick(object sender, EventArgs e) {
		this.ApplyFontSize(SessionGrid.Font.Size * 1.1f);
	}

	private void OnFontDecreaseClick(object sender, EventArgs e) {
		this.ApplyFontSize(SessionGrid.Font.Size / 1.1f);
	}

	/// <summary>
	/// Restores the font size stored as the default in appSettings.
	/// </summary>
	private void OnApplyDefaultsClick(object sender, EventArgs e) {
		this.ApplyFontSize(appSettings.DefaultFontSize);
	}
}
