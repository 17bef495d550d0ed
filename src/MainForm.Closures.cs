/*
 * Holds the main form's grid-menu click handlers and the small classes that carry state into them.
 * Each class keeps the values one menu entry, background job or row test needs, and one of its
 * methods is handed out as an event handler, Action or row predicate. Most handlers first gather
 * matching flows from the owner's Sessions, Peers or Hosts lists. They then pass those flows to
 * SelectFlowsByTuple, or filter SessionView by them and switch to the Sessions tab. ComparerHolder
 * keeps static delegates that are built on first use and then reused, so repeated calls share one
 * instance.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using FlowUtils;
using PacketParser.Packets;

public sealed partial class MainForm : Form
{
	private ProtocolDetectionMode GetProtocolMode()
	{
		return this.SelectedDetectionMode();
	}

	private void OnSelectAllFlowsClick(object sender, EventArgs e)
	{
		SelectAllRows();
	}

	/// <summary>
	/// Copies the current selection into a HashSet first, so the row test is a set lookup and is
	/// not affected by the selection changing while SessionView re-evaluates its rows.
	/// </summary>
	private void OnShowSelectedPeersFlowsClick(object sender, EventArgs e)
	{
		SelectedPeerFlows context = new SelectedPeerFlows();
		context.Owner = this;
		context.Flows = new HashSet<IFlowListener>(GetSelectedFlows());
		SessionView.CountMatchingRows(new FlowFilter(context.ContainsFlow), true);
		mainTabs.SelectedTab = SessionsTab;
	}

	private void OnSelectAllPeersClick(object sender, EventArgs e)
	{
		SelectAllRows();
	}

	private void OnShowSelectedHostsFlowsClick(object sender, EventArgs e)
	{
		SelectedHostFlows context = new SelectedHostFlows();
		context.Owner = this;
		context.Flows = new HashSet<IFlowListener>(GetSelectedFlows());
		SessionView.CountMatchingRows(new FlowFilter(context.ContainsFlow), true);
		mainTabs.SelectedTab = SessionsTab;
	}

	private void OnSelectAllHostsClick(object sender, EventArgs e)
	{
		SelectAllRows();
	}

	[Serializable]
	private sealed partial class ComparerHolder
	{
		/// <summary>
		/// Built on first use by FileItem.ImportFile and reused after that, so each invocation
		/// passes the same delegate instance.
		/// </summary>
		public static Action SharedAction;

		public static Comparison<IFlow> SharedComparison;

		public static Action SharedCallback;

		public static readonly ComparerHolder Instance = new ComparerHolder();

		/// <summary>
		/// Orders flows by start time, ties by five-tuple, so Flow_ID follows the time line.
		/// </summary>
		internal int CompareFlows(IFlow a, IFlow b)
		{
			int byTime = a.GetStartTime().CompareTo(b.GetStartTime());
			// A start-time tie goes to FiveTuple.CompareTo, so two flows compare as 0 only when
			// both their start time and their five-tuple are equal.
			return byTime != 0 ? byTime : a.FiveTuple.CompareTo(b.FiveTuple);
		}

		/// <summary>
		/// Tells that the extraction found no frame, with ExtractForm's frame-count label and 0.
		/// </summary>
		internal void CancelImport()
		{
			MessageBox.Show(StringTable.aun(-1748549339) + 0);
		}

		internal void OnImportAborted()
		{
			CancelImport();
		}
	}

	private sealed class AnalysisTask
	{
		public ICollection<string> Paths;

		public MainForm Owner;

		public Action<ICollection<string>, CaptureProgressForm, IMembershipSet<FiveTuple>> Callback;

		public CaptureProgressForm Source;

		/// <summary>
		/// Owner.flowFilter is read when Run executes, not when the task is built, so the callback
		/// gets whatever filter the form holds at that moment.
		/// </summary>
		internal void Run()
		{
			Callback(Paths, Source, Owner.flowFilter);
		}
	}

	private sealed class ExportContext
	{
		public DataGridView Grid;

		public int RowCount;

		public int SelectionKey;

		/// <summary>
		/// RowCount and SelectionKey are recorded earlier. A change in the number of selected rows,
		/// or in the key GridHelper computes from them, counts as a change, even when the count
		/// stays the same.
		/// </summary>
		internal bool HasSelectionChanged()
		{
			return RowCount != Grid.SelectedRows.Count || SelectionKey != GridHelper.GetSelectionKey(Grid.SelectedRows);
		}
	}

	private sealed class DetailOpener
	{
		public MainForm Owner;

		public IFlowListener Flow;

		/// <summary>
		/// The form's cursor shows a wait cursor while the transcript form is built. A
		/// StreamTimeoutException from building or showing it is reported in a message box and
		/// handed to RecoverFromTimeout.
		/// </summary>
		internal void OnDetailsClick(object sender, EventArgs e)
		{
			try
			{
				Owner.Cursor = Cursors.WaitCursor;
				FlowTranscriptForm transcriptForm = new FlowTranscriptForm(Flow, Owner);
				transcriptForm.Show();
				Owner.Cursor = Cursors.Default;
			}
			catch (IdleStreamGuard.StreamTimeoutException)
			{
				MessageBox.Show(StringTable.Get(-1748540084));
				Owner.RecoverFromTimeout();
			}
		}
	}

	private sealed class FileImportState
	{
		public MainForm Owner;

		public string[] Names;

		internal void LoadNames()
		{
			Owner.StartAnalysis(Names);
		}
	}

	private sealed class SizeGuard
	{
		public Form Window;

		internal void CloseWindow()
		{
			Window.Close();
		}
	}

	private sealed class DetailLoader
	{
		public MainForm Owner;

		public DataGridView Grid;

		public int Key;

		/// <summary>
		/// Waits 100 ms and then compares the selection key, so a selection that changes quickly
		/// does not start a capture build. The key is compared again after
		/// CreateCaptureFromSelection returns, and a result built for a selection that no longer
		/// exists is dropped.
		/// </summary>
		internal void LoadDetails()
		{
			Thread.Sleep(100);
			if (Grid.SelectedRows.Count > 0 && Key == GridHelper.GetSelectionKey(Grid.SelectedRows))
			{
				try
				{
					ImageLoader imageLoader = new ImageLoader();
					imageLoader.Parent = this;
					int flowCount;
					// flowCount is written through the out parameter and is later shown in the log
					// line that reports how many flows were taken.
					imageLoader.File = Owner.CreateCaptureFromSelection(null, out flowCount);
					if (imageLoader.File != null && Key == GridHelper.GetSelectionKey(Grid.SelectedRows))
					{
						Owner.previewBox.Tag = imageLoader.File;
						GridHelper.SetLog(Owner.LogBox, StringTable.Get(-1748540119) + flowCount.ToString() + StringTable.Get(-1748540101));
						GridHelper.AppendLog(Owner.LogBox, StringTable.Get(-1748540160) + imageLoader.File.GetFile().Name + StringTable.Get(-1748540101));
						GridHelper.AppendLog(Owner.LogBox, StringTable.Get(-1748540143) + imageLoader.File.GetFile().Length.ToString(StringTable.Get(-1748540062), Owner.numberFormat) + StringTable.Get(-1748540054));
						// The image update goes through previewBox.Invoke, so ShowImage runs on
						// the thread that owns the control.
						Owner.previewBox.Invoke(new Action(imageLoader.ShowImage));
					}
				}
				catch (FileNotFoundException ex)
				{
					MessageBox.Show(ex.Message, StringTable.Get(-1748540045), MessageBoxButtons.OK);
				}
			}
		}
	}

	private sealed class FlagFilter
	{
		public MainForm Owner;

		public byte RequiredFlags;

		public byte ExcludedFlags;

		internal void OnFlagFilterClick(object sender, EventArgs e)
		{
			HashSet<FiveTuple> hashSet = new HashSet<FiveTuple>();
			for (int i = 0; i < Owner.Sessions.Count; i++)
			{
				// A session is kept when every RequiredFlags bit is set and no ExcludedFlags bit
				// is set. For example, with Required 0x02 and Excluded 0x10, flags 0x03 pass, 0x12
				// fail (an excluded bit), and 0x01 fails (the required bit is missing).
				if ((Owner.Sessions[i].FlagsRaw & RequiredFlags) == RequiredFlags && (Owner.Sessions[i].FlagsRaw & ExcludedFlags) == 0)
				{
					hashSet.Add(Owner.Sessions[i].FiveTuple);
				}
			}
			// The collected tuples are passed to SelectFlowsByTuple, and an empty set is passed as
			// well when nothing matched.
			Owner.SelectFlowsByTuple(hashSet, false, false);
		}
	}

	private sealed class PeerMenuState
	{
		public FlowRoundTripTracker Conversation;

		public MainForm Owner;

		/// <summary>
		/// The clicked service alone: as OnShowSelectedPeersFlowsClick, with its flows in place of the
		/// selection.
		/// </summary>
		internal void OnShowPeerFlowsClick(object sender, EventArgs e)
		{
			Owner.SessionView.CountMatchingRows(new FlowFilter(new SelectedPeerFlows { Owner = Owner, Flows = new HashSet<IFlowListener>(Conversation.GetFlows()) }.ContainsFlow), true);
			Owner.mainTabs.SelectedTab = Owner.SessionsTab;
		}
	}

	private sealed class ExportContext2
	{
		public CaptureProgressForm Exporter;

		public MainForm Owner;

		public long TotalBytes;

		public List<CaptureFile> Files;

		public Action<string> Progress;

		/// <summary>
		/// Sends a progress line to the exporter's log, so it can serve as an Action&lt;string&gt;
		/// callback.
		/// </summary>
		internal void WriteLine(string line)
		{
			Exporter.AppendLog(line);
		}
	}

	private sealed class ImageLoader
	{
		public CaptureFile File;

		public DetailLoader Parent;

		internal void ShowImage()
		{
			Parent.Owner.previewBox.Image = ImageResources.GetCaptureImage();
			Parent.Owner.previewBox.Cursor = Cursors.Default;
			// The handler is removed before it is added, so calling ShowImage repeatedly leaves
			// one subscription and not several. Removing a handler that is not attached does
			// nothing.
			Parent.Owner.previewBox.MouseDown -= Parent.Owner.OnPreviewRightClick;
			Parent.Owner.previewBox.MouseDown += Parent.Owner.OnPreviewRightClick;
			Parent.Owner.hintToolTip.SetToolTip(Parent.Owner.previewBox, File.GetFile().Name);
		}
	}

	private sealed class PortFilter
	{
		public MainForm Owner;

		public IPv4Packet.RFC1700Protocols Protocol;

		public int Port;

		internal void OnPortFilterClick(object sender, EventArgs e)
		{
			HashSet<FiveTuple> hashSet = new HashSet<FiveTuple>();
			for (int i = 0; i < Owner.Sessions.Count; i++)
			{
				if (Owner.Sessions[i].FiveTuple.Protocol == Protocol)
				{
					if (Owner.Sessions[i].FiveTuple.EndPointSmall.Port == Port || Owner.Sessions[i].FiveTuple.EndPointBig.Port == Port)
					{
						hashSet.Add(Owner.Sessions[i].FiveTuple);
					}
				}
			}
			Owner.SelectFlowsByTuple(hashSet, false, false);
		}
	}

	private sealed class HostMenuState
	{
		public HostStatistics Source;

		public MainForm Owner;

		/// <summary>
		/// The clicked host alone: as OnShowSelectedHostsFlowsClick, with its flows in place of the
		/// selection.
		/// </summary>
		internal void OnShowHostFlowsClick(object sender, EventArgs e)
		{
			Owner.SessionView.CountMatchingRows(new FlowFilter(new SelectedHostFlows { Owner = Owner, Flows = new HashSet<IFlowListener>(Source.GetFlows()) }.ContainsFlow), true);
			Owner.mainTabs.SelectedTab = Owner.SessionsTab;
		}
	}

	private sealed class ConversationReporter
	{
		public FlowAnalyzer Conversations;

		public ExportContext2 Context;

		internal void ShowReport()
		{
			// The report starts with a heading line and adds one line per duplicate pair: file
			// number and name of the first file, then of the second. With no pairs, only the
			// heading is shown.
			StringBuilder report = new StringBuilder(StringTable.Get(-1748540732));
			report.AppendLine();
			foreach (Tuple<CaptureFile, CaptureFile> pair in Conversations.GetDuplicateFiles())
			{
				report.AppendLine(pair.Item1.GetFileNumber().ToString() + StringTable.Get(-1748540870) + pair.Item1.GetFile().Name + StringTable.Get(-1748540925) + pair.Item2.GetFileNumber().ToString() + StringTable.Get(-1748540870) + pair.Item2.GetFile().Name);
			}
			MessageBox.Show(Context.Owner, report.ToString(), StringTable.Get(-1748540905));
		}
	}

	private sealed class FlowSelection
	{
		public ISet<FiveTuple> Selected;

		public MainForm Owner;

		/// <summary>
		/// The index points into Owner.Sessions. The flow counts as selected when its five-tuple is
		/// in Selected.
		/// </summary>
		internal bool IsFlowSelected(int index)
		{
			return Selected.Contains(Owner.Sessions[index].FiveTuple);
		}

		/// <summary>
		/// A conversation counts as selected as soon as any one of its flows is in the set. A
		/// conversation with no flows is never selected.
		/// </summary>
		internal bool IsConversationSelected(int index)
		{
			foreach (IFlowListener item in Owner.Peers[index].GetFlows())
			{
				if (Selected.Contains(item.FiveTuple))
				{
					return true;
				}
			}
			return false;
		}

		internal bool IsHostSelected(int index)
		{
			foreach (IFlowListener item in Owner.Hosts[index].GetFlows())
			{
				if (Selected.Contains(item.FiveTuple))
				{
					return true;
				}
			}
			return false;
		}
	}

	private sealed class ColumnFilterItem
	{
		public string Path;

		public MainForm Owner;

		internal void OnOpenPathClick(object sender, EventArgs e)
		{
			Owner.GetActiveView().SetColumnFilter(Path);
		}
	}

	private sealed partial class SelectedPeerFlows
	{
		public HashSet<IFlowListener> Flows;

		public MainForm Owner;

		internal bool ContainsFlow(int index) => Flows.Contains(Owner.Sessions[index]);
	}

	private sealed class FileItem
	{
		public string FileName;

		public ExportContext2 Context;

		public EventHandler Handler;

		internal void AddMenuItem()
		{
			EventHandler handler = Handler;
			if (handler == null)
			{
				// The handler is created once and stored, so every menu entry added through this
				// object shares one delegate instance.
				handler = Handler = new EventHandler(OnMenuItemClick);
			}
			// The item's name is the file name itself. A click passes that name alone to
			// StartAnalysis.
			Context.Owner.recentFilesMenu.DropDownItems.Add(new ToolStripMenuItem(FileName, null, handler, FileName));
			Context.Owner.recentFilesMenu.Enabled = true;
			Context.Owner.recentFilesMenu.Visible = true;
		}

		internal void OnMenuItemClick(object sender, EventArgs e)
		{
			Context.Owner.StartAnalysis(new string[] { FileName });
		}

		internal void ImportFile()
		{
			FileInfo fileInfo = new FileInfo(FileName);
			// The file's size is added to the running total before the limit check, and when
			// CheckSizeLimit returns false the import stops before the extract dialog opens.
			Context.TotalBytes += fileInfo.Length;
			if (!Context.Owner.CheckSizeLimit(Context.TotalBytes, Context.Exporter))
			{
				return;
			}
			ExtractForm extractForm = new ExtractForm();
			extractForm.SetInputPath(fileInfo.FullName);
			DialogResult dialogResult = extractForm.ShowDialog(Context.Owner);
			if (dialogResult == DialogResult.OK)
			{
				// Files are numbered from 1 in the order they are added: the first opened file
				// gets 1 and the next gets 2.
				CaptureFile captureFile = CaptureFile.OpenFile(extractForm.GetOutputPath(), Context.Files.Count + 1, Context.Progress);
				Context.Files.Add(captureFile);
			}
			else if (dialogResult == DialogResult.No)
			{
				// When the dialog returns No, the shared CancelImport delegate runs through the
				// owner's Invoke, on the form's thread. Any result other than OK or No adds
				// nothing and shows nothing.
				Context.Owner.Invoke(ComparerHolder.SharedAction ?? (ComparerHolder.SharedAction = new Action(ComparerHolder.Instance.CancelImport)));
			}
			extractForm.Dispose();
		}
	}

	private sealed class CountContext
	{
		public MainForm Owner;

		public IDictionary<FiveTuple, List<DateTime>> Timestamps;

		/// <summary>
		/// A flow matches when any of its recorded timestamps lies between its start and end time,
		/// both ends included. A flow whose tuple has no entry never matches.
		/// </summary>
		internal bool IsFlowInTimeRange(int index)
		{
			IFlowListener flow = Owner.Sessions[index];
			if (Timestamps.ContainsKey(flow.FiveTuple))
			{
				foreach (DateTime item in Timestamps[flow.FiveTuple])
				{
					if (item >= ((IFlow)flow).GetStartTime() && item <= flow.GetEndTime())
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Unlike the flow test, conversations and hosts match on the presence of a tuple key
		/// alone. The recorded times are not checked against the flow's time span.
		/// </summary>
		internal bool IsConversationMatched(int index)
		{
			foreach (IFlowListener item in Owner.Peers[index].GetFlows())
			{
				if (Timestamps.ContainsKey(item.FiveTuple))
				{
					return true;
				}
			}
			return false;
		}

		internal bool IsHostMatched(int index)
		{
			foreach (IFlowListener item in Owner.Hosts[index].GetFlows())
			{
				if (Timestamps.ContainsKey(item.FiveTuple))
				{
					return true;
				}
			}
			return false;
		}
	}

	private sealed class RecentFileContext
	{
		public MainForm Owner;

		public string FilePath;

		internal void OnSaveClick(object sender, EventArgs e)
		{
			CaptureFile captureFile = null;
			// The preview box's tag is passed as a CaptureFile, or as null when it holds something
			// else. StartProcess is called only when a capture file comes back.
			GeneralUtils.FindToolStripTag<CaptureFile>(Owner.GridMenu, out captureFile, Owner.previewBox.Tag as CaptureFile);
			if (captureFile != null)
			{
				Owner.StartProcess(captureFile, FilePath);
			}
		}
	}

	private sealed partial class SelectedHostFlows
	{
		public HashSet<IFlowListener> Flows;

		public MainForm Owner;

		internal bool ContainsFlow(int index) => Flows.Contains(Owner.Sessions[index]);
	}

	private sealed class FileListEntry
	{
		public ListViewItem Item;

		public MainForm Owner;

		internal void AddItem()
		{
			Owner.SummaryList.Items.Add(Item);
		}
	}

	private sealed class AddressFilter
	{
		public MainForm Owner;

		public IPAddress Address;

		/// <summary>
		/// Collects every session that has Address on either endpoint and then hands the set to
		/// SelectFlowsByTuple.
		/// </summary>
		internal void OnAddressFilterClick(object sender, EventArgs e)
		{
			HashSet<FiveTuple> hashSet = new HashSet<FiveTuple>();
			for (int i = 0; i < Owner.Sessions.Count; i++)
			{
				if (Owner.Sessions[i].FiveTuple.EndPointSmall.Address.Equals(Address) || Owner.Sessions[i].FiveTuple.EndPointBig.Address.Equals(Address))
				{
					hashSet.Add(Owner.Sessions[i].FiveTuple);
				}
			}
			Owner.SelectFlowsByTuple(hashSet, false, false);
		}
	}

	private sealed class ColumnSortItem
	{
		public string FirstPath;

		public string SecondPath;

		public MainForm Owner;

		internal void OnFirstOpenClick(object sender, EventArgs e)
		{
			// GetActiveView is called at click time, so the filter goes to whichever view is
			// active when the click happens.
			Owner.GetActiveView().SetColumnFilter(FirstPath);
		}

		internal void OnSecondOpenClick(object sender, EventArgs e)
		{
			Owner.GetActiveView().SetColumnFilter(SecondPath);
		}
	}

	private sealed class FilterHandlerClosure
	{
		public FilteredGridControl Tracker;

		public string Text;

		public bool FirstFlag;

		public bool SecondFlag;

		/// <summary>
		/// Puts the entry's filter in the view's box, joined to the text there when FirstFlag is
		/// set, and applies it when SecondFlag is set.
		/// </summary>
		internal void OnFilterItemClick(object sender, EventArgs e) => Tracker.TryApplyFilter(Text, FirstFlag, SecondFlag);
	}

	private sealed partial class FilterEvaluator
	{
		public MainForm Owner;

		public FilteredGridControl.RowMatcher Mode;

		public TimelineBitmap Options;

		internal void BeginWait()
		{
			Owner.Cursor = Cursors.WaitCursor;
		}

		/// <summary>
		/// With a null filter, the host matches only if it has at least one flow. A host with no
		/// flows returns false even then.
		/// </summary>
		internal bool MatchesAnyFlow(global::FlowFilter filter, DataTable table, int index)
		{
			HostStatistics host = Owner.Hosts[index];
			foreach (IFlowListener flow in host.GetFlows())
			{
				if (filter == null)
				{
					return true;
				}
				FiveTuple fiveTuple;
				// The test tuple uses the host's own endpoint on both sides: the big endpoint when
				// its address equals the host's address, otherwise the small one.
				if (host.GetAddress().Equals(flow.FiveTuple.EndPointBig.Address))
				{
					fiveTuple = new FiveTuple(flow.FiveTuple.EndPointBig, flow.FiveTuple.EndPointBig, flow.FiveTuple.Protocol, flow.FiveTuple.VLAN);
				}
				else
				{
					fiveTuple = new FiveTuple(flow.FiveTuple.EndPointSmall, flow.FiveTuple.EndPointSmall, flow.FiveTuple.Protocol, flow.FiveTuple.VLAN);
				}
				if (filter.ContainsItem(fiveTuple))
				{
					return true;
				}
			}
			return false;
		}

		internal bool MatchesAnyConversation(global::FlowFilter filter, DataTable table, int index)
		{
			FlowRoundTripTracker tracker = Owner.Peers[index];
			foreach (IFlowListener flow in tracker.GetFlows())
			{
				if (filter == null)
				{
					return true;
				}
				FiveTuple fiveTuple;
				if (tracker.GetFlowKey().GetEndPoint().Equals(flow.FiveTuple.EndPointBig))
				{
					fiveTuple = new FiveTuple(new IPEndPoint(flow.FiveTuple.EndPointSmall.Address, flow.FiveTuple.EndPointBig.Port), flow.FiveTuple.EndPointBig, flow.FiveTuple.Protocol, flow.FiveTuple.VLAN);
				}
				else
				{
					fiveTuple = new FiveTuple(new IPEndPoint(flow.FiveTuple.EndPointBig.Address, flow.FiveTuple.EndPointSmall.Port), flow.FiveTuple.EndPointSmall, flow.FiveTuple.Protocol, flow.FiveTuple.VLAN);
				}
				if (filter.ContainsItem(fiveTuple))
				{
					return true;
				}
			}
			return false;
		}

		internal bool MatchesFlow(global::FlowFilter filter, DataTable table, int index)
		{
			// A null filter lets every session row through. Otherwise the session's own five-tuple
			// is looked up as it stands.
			if (filter == null)
			{
				return true;
			}
			IFlow flow = Owner.Sessions[index];
			return filter.ContainsItem(flow.FiveTuple);
		}
	}
}
