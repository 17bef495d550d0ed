using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;
using FlowUtils;

public sealed partial class CaptureProgressForm : Form
{
  private FlowAnalyzer _analyzer;
  private bool _closing;
  private DateTime _lastUpdatedControls;
  /// <summary>
  /// Progress is redrawn at most once every 100 ms, however often the timer fires.
  /// </summary>
  private readonly TimeSpan updateGUIInterval = new TimeSpan(0, 0, 0, 0, 100);
  private Timer _loadCheckingTimer;
  private readonly AppDataPaths _options;
  private IFrameTransformer _transformer;
  internal Func<int> ProgressProvider;
  private System.ComponentModel.IContainer components = null;
  private ProgressBar progressBar1;
  private CheckBox cbShowWhenDone;
  private TextBox tbStatus;
  #region Non-Public Methods

  internal CaptureProgressForm(AppDataPaths options)
  {
    this._options = options;

    this._analyzer = null;
    this.InitializeComponent();

    // The static flag keeps the checkbox choice from one form instance to the next.
    this.cbShowWhenDone.Checked = showFinishingDialog;
    this._lastUpdatedControls = DateTime.MinValue;

    this._loadCheckingTimer = new Timer();
    this._loadCheckingTimer.Tick += new EventHandler(this.LoadCheckingTimerTick);
    this._loadCheckingTimer.Interval = 200;
    this._loadCheckingTimer.Start();
  }

  private static bool showFinishingDialog = true;

  private void LoadCheckingTimerTick(object sender, EventArgs e)
  {
    this.LoadCheckingTimerTick(this._analyzer);
  }

  internal IEnumerable<IFlowListener> RunCapture(FlowDispatcher dispatcher, bool isLive, ICollection<ConnectionInfo> connections, List<IIndexSource> sources, IDictionary<string, int> overlapDict)
  {
    RunContext context = new RunContext();
    context.Owner = this;
    context.Source = dispatcher;
    context.Timer = new Stopwatch();
    context.Timer.Start();
    context.Source.StartReading(isLive, this._options.ParseDns);
    context.Source.StartDispatchTasks(isLive, this._options.GetTcpTimeout(), this._options.GetTimeout(), this._options.IdentifyProtocols, connections, sources, overlapDict, 10000);
    // Progress reported by the dispatcher takes precedence over the reader once this is set.
    this.ProgressProvider = new Func<int>(context.Source.GetProgressPercent);
    context.Source.AddCompletedHandler(new EventHandler(context.OnDispatcherCompleted));
    return context.Source.Transform((IEnumerable<PacketRecord>)null);
  }

  internal List<IFlowListener> RunCaptureInternal(FlowAnalyzer analyzer, ICollection<ConnectionInfo> connections, List<IIndexSource> sources, bool performIdentification, bool includeEmptyFlows, IDictionary<string, int> overlapDict, out IEnumerable<HostStatistics> hostStatistics, bool garbageCollect, out ICollection<FlowRoundTripTracker> roundTrips, bool trackRoundTrips, TimeSpan tcpTimeout, TimeSpan timeout, long startOffset)
  {
    this._analyzer = analyzer;

    DateTime started = DateTime.Now;
    AppendLog(StringTable.aun(-1748543896));
    // Access to the analyzer's file list is locked because other threads may use it while the load
    // runs.
    lock (this._analyzer)
    {
      foreach (CaptureFile f in this._analyzer.GetFiles())
      {
        AppendLog(f.GetFile().Name + StringTable.aun(-1748543901) + f.GetFile().Length.ToString() + StringTable.aun(-1748543933));
      }
    }

    var flowsByTuple = new SortedList<FiveTuple, IFlowListener>();
    var ret = new List<IFlowListener>();
    var flowTable = new FlowTable(this._options.ShowEmptyFlows, null);
    using (this._transformer = new QueueDrainer(80, 4000, 3000, connections, sources, performIdentification, overlapDict, garbageCollect, tcpTimeout, timeout, false))
    {
      IEnumerable<PacketRecord> packets;
      if (startOffset > 0L)
      {
        packets = this._analyzer.EnumeratePacketsFrom(startOffset);
      }
      else
      {
        // When the start offset is zero or negative, packets are read from the start.
        packets = this._analyzer.EnumeratePacketsFrom(long.MaxValue);
      }

      foreach (IFlowListener flow in this._transformer.Transform(packets))
      {
        if (trackRoundTrips)
        {
          flowTable.AddFlow(flow);
        }
        // Flows with no application-layer bytes are kept only when empty flows are requested.
        if (flow.ApplicationLayerDataBytes > 0L || includeEmptyFlows)
        {
          if (!flowsByTuple.ContainsKey(flow.FiveTuple))
          {
            flowsByTuple.Add(flow.FiveTuple, flow);
            ret.Add(flow);
          }
          else
          {
            IFlowListener existing = flowsByTuple[flow.FiveTuple];
            // A flow whose tuple was already seen begins a new conversation only if the earlier
            // one has expired; otherwise it is attached to the existing one.
            if (FlowPopularityTracker.IsExpired(existing, ((IFlow)flow).GetStartTime(), tcpTimeout, timeout))
            {
              flowsByTuple[flow.FiveTuple] = flow;
              ret.Add(flow);
            }
            else
            {
              existing.Merge(flow);
            }
          }
        }
        // Closing the form ends the load early, but the out parameters are still set and the flows
        // gathered so far are returned.
        if (this._closing)
        {
          hostStatistics = this._transformer.GetMergedResults();
          if (trackRoundTrips)
          {
            roundTrips = flowTable.TakeFlows();
          }
          else
          {
            roundTrips = new List<FlowRoundTripTracker>();
          }
          return ret;
        }
      }
      hostStatistics = this._transformer.GetMergedResults();
      if (trackRoundTrips)
      {
        roundTrips = flowTable.TakeFlows();
      }
      else
      {
        roundTrips = new List<FlowRoundTripTracker>();
      }
    }

    lock (this._analyzer)
    {
      long bytesParsed = this._analyzer.GetTotalLength();
      // Elapsed time is measured from the start of the method, so the file listing is included in
      // the throughput figures.
      this.ConclusionWork(DateTime.Now.Subtract(started), bytesParsed, this._analyzer.GetFiles());
    }
    return ret;
  }

  private void ConclusionWork(TimeSpan packetProcessingTime, long bytesParsed, ICollection<CaptureFile> captureFiles)
  {
    // The timer is stopped first so a late tick cannot overwrite the final 100%.
    this._loadCheckingTimer.Stop();
    UpdateProgressBar(100);
    if (this.cbShowWhenDone.Checked && !this._closing)
    {
      try
      {
        // The form is closed on its UI thread; an error raised while closing, such as on an
        // already disposed form, is ignored.
        Invoke((MethodInvoker)Close);
      }
      catch (Exception)
      {
      }
    }
    else
    {
      AppendLog(StringTable.aun(-1748543915) + packetProcessingTime.TotalSeconds.ToString() + StringTable.aun(-1748555360));
      // Throughput is shown in MiB per second and in megabits per second, which is bytes times 8.
      // A zero elapsed time gives infinity here, not an exception.
      AppendLog(StringTable.aun(-1748555351) + bytesParsed.ToString() + StringTable.aun(-1748543901) + (bytesParsed / packetProcessingTime.TotalSeconds / 1024d / 1024d).ToString(StringTable.aun(-1748555336)) + StringTable.aun(-1748555392) + (bytesParsed * 8L / packetProcessingTime.TotalSeconds / 1024d / 1024d).ToString(StringTable.aun(-1748555336)) + StringTable.aun(-1748555374));

      foreach (CaptureFile captureFile in captureFiles)
      {
        foreach (KeyValuePair<long, long> range in captureFile.GetSkippedRanges())
        {
          // Each range is shown as its start and length, followed by its end, which is start plus
          // length.
          AppendLog(StringTable.aun(-1748555291) + captureFile.GetFile().Name + StringTable.aun(-1748539589) + range.Key.ToString() + StringTable.aun(-1748555270) + range.Value.ToString() + StringTable.aun(-1748535132) + (range.Key + range.Value).ToString() + StringTable.aun(-1748540101));
        }
      }
    }
  }

  private void LoadCheckingTimerTick(FlowAnalyzer captureFileReader)
  {
    if (!this._closing && (DateTime.Now > this._lastUpdatedControls.Add(this.updateGUIInterval)))
    {
      this._lastUpdatedControls = DateTime.Now;

      // Update the progress bar.
      if (this.ProgressProvider != null)
      {
        UpdateProgressBar(this.ProgressProvider());
      }
      else if (captureFileReader != null)
      {
        UpdateProgressBar(captureFileReader.GetProgressPercent());
      }
      // The timestamp is set again after the update, so a slow redraw still postpones the next
      // one.
      this._lastUpdatedControls = DateTime.Now;
    }
  }

  private void UpdateProgressBar(int newValue)
  {
    ProgressUpdate update = new ProgressUpdate();
    update.Owner = this;
    update.Value = newValue;

    // Values are clamped to 0 through 100 to match the progress bar range.
    if (update.Value > 100)
    {
      update.Value = 100;
    }

    if (update.Value < 0)
    {
      update.Value = 0;
    }

    // The bar never moves backwards, so a lower value from another provider is ignored.
    if (progressBar1.Value < update.Value && !_closing)
    {
      try
      {
        if (this.progressBar1.InvokeRequired)
        {
          this.progressBar1.Invoke(new Action(update.Apply));
        }
        else
        {
          // The bar starts as a marquee and becomes a block bar on the first real value.
          if (this.progressBar1.Style != ProgressBarStyle.Blocks)
          {
            this.progressBar1.Style = ProgressBarStyle.Blocks;
          }

          this.progressBar1.Value = update.Value;
        }
      }
      catch (ObjectDisposedException)
      {
      }
    }
  }

  /// <summary>
  /// Update the output displayed on the GUI.
  /// </summary>
  /// <param name="text">the text to update the status TextBoxBase with</param>
  public void AppendLog(string text)
  {
    if (!this._closing)
    {
      GridHelper.AppendLog(this.tbStatus, text + StringTable.aun(-1748540101));
    }
  }

  private void CaptureProgressForm_FormClosing(object sender, FormClosingEventArgs e)
  {
    this._closing = true;
    if (this._loadCheckingTimer != null)
    {
      if (this._loadCheckingTimer.Enabled)
      {
        this._loadCheckingTimer.Stop();
      }
    }

    if (this._transformer != null)
    {
      // The results are fetched and thrown away, which stops the transformer before the form
      // closes.
      this._transformer.GetMergedResults();
    }
  }

  private void CbShowWhenDoneClick(object sender, EventArgs e)
  {
    showFinishingDialog = this.cbShowWhenDone.Checked;
  }

  protected override void Dispose(bool disposing)
  {
    if (disposing && (components != null))
    {
      components.Dispose();
    }
    base.Dispose(disposing);
  }

  private void InitializeComponent()
  {
    System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CaptureProgressForm));
    this.progressBar1 = new System.Windows.Forms.ProgressBar();
    this.cbShowWhenDone = new System.Windows.Forms.CheckBox();
    this.tbStatus = new System.Windows.Forms.TextBox();
    this.SuspendLayout();
    // 
    // progressBar1
    // 
    this.progressBar1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                | System.Windows.Forms.AnchorStyles.Right)));
    this.progressBar1.Location = new System.Drawing.Point(12, 22);
    this.progressBar1.Name = StringTable.aun(-1748549089);
    this.progressBar1.Size = new System.Drawing.Size(260, 23);
    this.progressBar1.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
    this.progressBar1.TabIndex = 0;
    // 
    // cbShowWhenDone
    // 
    this.cbShowWhenDone.AutoSize = true;
    this.cbShowWhenDone.Checked = true;
    this.cbShowWhenDone.CheckState = System.Windows.Forms.CheckState.Checked;
    this.cbShowWhenDone.Location = new System.Drawing.Point(13, 52);
    this.cbShowWhenDone.Name = StringTable.aun(-1748555328);
    this.cbShowWhenDone.Size = new System.Drawing.Size(176, 17);
    this.cbShowWhenDone.TabIndex = 1;
    this.cbShowWhenDone.Text = StringTable.aun(-1748555485);
    this.cbShowWhenDone.UseVisualStyleBackColor = true;
    this.cbShowWhenDone.Click += new System.EventHandler(this.CbShowWhenDoneClick);
    // 
    // tbStatus
    // 
    this.tbStatus.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                | System.Windows.Forms.AnchorStyles.Left)
                | System.Windows.Forms.AnchorStyles.Right)));
    this.tbStatus.Location = new System.Drawing.Point(12, 76);
    this.tbStatus.Multiline = true;
    this.tbStatus.Name = StringTable.aun(-1748543789);
    this.tbStatus.ReadOnly = true;
    this.tbStatus.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
    this.tbStatus.Size = new System.Drawing.Size(260, 176);
    this.tbStatus.TabIndex = 2;
    // 
    // CaptureProgressForm
    // 
    this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
    this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
    this.ClientSize = new System.Drawing.Size(284, 264);
    this.Controls.Add(this.tbStatus);
    this.Controls.Add(this.cbShowWhenDone);
    this.Controls.Add(this.progressBar1);
    this.Icon = ((System.Drawing.Icon)(resources.GetObject(StringTable.aun(-1748549210))));
    this.MaximizeBox = false;
    this.MinimizeBox = false;
    this.Name = StringTable.aun(-1748555519);
    this.Text = StringTable.aun(-1748555491);
    this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.CaptureProgressForm_FormClosing);
    this.ResumeLayout(false);
    this.PerformLayout();
  }

  #endregion Non-Public Methods

  private sealed partial class RunContext
  {
    public Stopwatch Timer;
    public CaptureProgressForm Owner;
    public FlowDispatcher Source;

    /// <summary>
    /// When the dispatcher is done, the run's time, bytes and files are reported.
    /// </summary>
    public void OnDispatcherCompleted(object sender, EventArgs e)
    {
      this.Timer.Stop();
      this.Owner.ConclusionWork(this.Timer.Elapsed, this.Source.GetTotalBytes(), this.Source.GetFiles());
    }
  }

  private sealed partial class ProgressUpdate
  {
    public CaptureProgressForm Owner;
    public int Value;

    public void Apply()
    {
      this.Owner.UpdateProgressBar(this.Value);
    }
  }

  public delegate void ResultsHandler(IList<ConversationFlow> flows);
}
