public sealed partial class PayloadEncoderForm : System.Windows.Forms.Form {
    /// <summary>
    /// Maps each capture file to the flows that have data in it. It also serves as the lock object:
    /// IndexStreams fills it under the lock, and RunSearch holds the same lock for its whole scan.
    /// A search started while indexing is still running therefore waits for indexing to finish.
    /// </summary>
    private System.Collections.Generic.SortedList<CaptureFile, System.Collections.Generic.List<ConversationFlow>> streamSessions;

    /// <summary>
    /// Ticks every 200 ms while a search runs, driving UpdateProgress on the UI thread;
    /// ResetControls stops it.
    /// </summary>
    private System.Windows.Forms.Timer progressTimer;

    /// <summary>
    /// Created anew for each search; RunSearch polls its CancellationPending, which OnStopClicked
    /// sets through CancelAsync.
    /// </summary>
    private System.ComponentModel.BackgroundWorker searchWorker;

    /// <summary>
    /// Holds only the non-null filters passed to the constructor, so it has zero, one or two
    /// entries.
    /// </summary>
    private IMembershipSet<FlowUtils.FiveTuple>[] flowFilters;

    /// <summary>
    /// Matched flow to up to three timestamps of matching records. It is concurrent because the
    /// Parallel.ForEach bodies in RunSearch add to it at the same time. Its key count is what
    /// countLabel shows.
    /// </summary>
    private System.Collections.Concurrent.ConcurrentDictionary<FlowUtils.FiveTuple, System.Collections.Generic.List<System.DateTime>> flowTimestamps = new System.Collections.Concurrent.ConcurrentDictionary<FlowUtils.FiveTuple, System.Collections.Generic.List<System.DateTime>> ();

    /// <summary>
    /// Designer container; Dispose releases it together with the form.
    /// </summary>
    private System.ComponentModel.IContainer components;

    private System.Windows.Forms.TextBox searchTextBox;

    private System.Windows.Forms.Button startButton;

    private System.Windows.Forms.CheckedListBox encodingList;

    private System.Windows.Forms.CheckBox caseSensitiveCheck;

    private System.Windows.Forms.RadioButton regexRadio;

    private System.Windows.Forms.RadioButton textRadio;

    private System.Windows.Forms.GroupBox textGroup;

    /// <summary>
    /// Starts disabled and gray, showing the placeholder text that ClearPatternHint compares
    /// against.
    /// </summary>
    private System.Windows.Forms.TextBox regexTextBox;

    private System.Windows.Forms.Label hintLabel;

    private System.Windows.Forms.Button stopButton;

    private System.Windows.Forms.ProgressBar progressBar;

    private System.Windows.Forms.Label statusLabel;

    private System.Windows.Forms.Label countLabel;

    private System.Windows.Forms.RadioButton matchAnyRadio;

    private System.Windows.Forms.RadioButton matchAllRadio;

    private System.Windows.Forms.GroupBox matchGroup;

    private System.Windows.Forms.TextBox customTextBox;

    private System.Windows.Forms.RadioButton customRadio;

    private System.Windows.Forms.Panel bottomPanel;

    private System.Windows.Forms.LinkLabel helpLink;


    /// <summary>
    /// Every value is added, checked, to encodingList by the constructor. Because that list is
    /// sorted, the items appear alphabetically rather than in this numeric order.
    /// </summary>
    private enum PayloadEncodings : int {
        ASCII = 0,
        Base64 = 1,
        DNS = 2,
        HTML = 3,
        UTF8 = 4,
        UTF16 = 5,
        CodePage850 = 6,
        CodePage437 = 7,
        CodePage932 = 8,
        CodePage936 = 9,
        CodePage949 = 10,
        CodePage1251 = 11,
        CodePage1256 = 12,
        QuotedPrintable = 13,
        URL = 14,
    }

    /// <summary>
    ///   Creates instance of the search window.
    /// </summary>
    public PayloadEncoderForm(
        System.Collections.Generic.List<IFlowListener> flows,
        IMembershipSet<FlowUtils.FiveTuple> firstFilter,
        IMembershipSet<FlowUtils.FiveTuple> secondFilter) {
        string setting;
        // Construction fails with an exception when the license setting cannot be obtained, so no
        // window is built in that case.
        if (!LicenseInfo.GetInstance().TryGetSetting(out setting)) {
            throw new System.Exception(StringTable.aun((-1748542794)));
        }

        this.InitializeComponent();
        var filters = new System.Collections.Generic.List<IMembershipSet<FlowUtils.FiveTuple>>();
        if (firstFilter != null) {
            filters.Add(firstFilter);
        }

        if (secondFilter != null) {
            filters.Add(secondFilter);
        }

        this.flowFilters = filters.ToArray();

        // Abort is the result reported unless RunSearch finishes a full scan, which sets OK before
        // closing. Closing the form any other way, or stopping early, leaves Abort.
        this.DialogResult = System.Windows.Forms.DialogResult.Abort;
        this.progressTimer = new System.Windows.Forms.Timer();
        this.progressTimer.Tick += new System.EventHandler(this.UpdateProgress);
        this.progressTimer.Interval = 200;

        // GetValues returns boxed enum values, so the list items stay PayloadEncodings.
        // OnStartClicked relies on this when it recovers them with OfType.
        foreach (var encoding in System.Enum.GetValues(typeof(PayloadEncodings))) {
            this.encodingList.Items.Add(encoding, true);
        }

        this.searchTextBox.Focus();
        this.searchTextBox.Select();

        this.streamSessions = new System.Collections.Generic.SortedList<CaptureFile, System.Collections.Generic.List<ConversationFlow>>();
        // Indexing runs off the UI thread, so the form can show before every flow's file ranges
        // have been grouped.
        var indexWorker = new System.ComponentModel.BackgroundWorker();
        indexWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.IndexStreams);
        indexWorker.RunWorkerAsync(flows);
    }


    /// <summary>
    ///   Invoked when the progress bar needs update.
    /// </summary>
    private void UpdateProgress(object sender, System.EventArgs e) {
        // Progress is the bytes read so far over the total size of all files. For files of 1000
        // and 3000 bytes with 500 and 1000 read, 100*1500/4000 gives 37.
        long total = 0, done = 0;
        // Indexing may still be adding files; it holds the lock, but so does the search for its
        // whole run, so the list is read without it and a tick that meets a change is skipped.
        try {
            foreach (var file in this.streamSessions.Keys) {
                total += file.GetFile().Length;
                done += file.GetLength();
            }
        } catch (System.InvalidOperationException) {
            return;
        }

        // With no files indexed yet, total is 0; forcing it to 1 avoids a division by zero and
        // shows 0 percent.
        if (total == 0) {
            total = 1;
        }

        // Clamped because a length counter could pass the file size; ProgressBar.Value throws for
        // values above its maximum of 100.
        this.progressBar.Value = System.Math.Min(100, (int) (100 * done / total));
        this.countLabel.Text = this.flowTimestamps.Keys.Count.ToString();
    }


    /// <summary>
    ///   Groups the sessions by the capture file that holds them.
    /// </summary>
    private void IndexStreams(
        object sender,
        System.ComponentModel.DoWorkEventArgs e) {
        // Each element is cast to ConversationFlow by the foreach, so a listener of any other type
        // throws InvalidCastException here.
        var flows = (System.Collections.Generic.List<IFlowListener>) e.Argument;
        lock (this.streamSessions) {
            foreach (ConversationFlow flow in flows) {
                // A flow whose ranges span several files is added to the list of each of those
                // files.
                foreach (var file in flow.GetFileRanges().Keys) {
                    if (!this.streamSessions.ContainsKey(file)) {
                        this.streamSessions.Add(file, new System.Collections.Generic.List<ConversationFlow>());

                        // The file's read counter is reset only when the file is first seen, so
                        // progress for that file starts at zero.
                        file.SetLength(0L);
                    }

                    this.streamSessions[file]. Add(flow);
                }
            }
        }
    }


    /// <summary>
    ///   Returns sessions that contain filter pattern in their PDUs (as specified
    ///   by the user when they launched the Find action from within the UI).
    /// </summary>
    public System.Collections.Generic.Dictionary<FlowUtils.FiveTuple, System.Collections.Generic.List<System.DateTime>> SnapshotFlows() {
        // Copies into a plain dictionary so callers get a stable set of keys. The timestamp lists
        // are the same instances the search filled, not copies.
        return System.Linq.Enumerable.ToDictionary(
                           this.flowTimestamps,
                           pair => pair.Key,
                           pair => pair.Value);
    }


    public bool MatchAll() {
        return this.matchAllRadio.Checked;
    }


    /// <summary>
    ///   Search payloads.
    /// </summary>
    private void OnStartClicked(object sender, System.EventArgs e) {
        // Inputs are locked before validation; the early-return path calls ResetControls to unlock
        // them and stop the timer.
        this.stopButton.Enabled = true;
        this.startButton.Enabled = false;
        this.textRadio.Enabled = false;
        this.textGroup.Enabled = false;
        this.matchGroup.Enabled = false;
        this.progressTimer.Start();

        var ignoreCase = false;
        var patterns = new System.Collections.Generic.SortedList
                           <string, System.Tuple<byte[], int[], int[]>>();
        System.Text.RegularExpressions.Regex regex = null;

        // && binds tighter than ||, so this rejects short text only in text mode and a short
        // pattern only in regex mode. For example, "ab" (length 2) is refused, while "abc" passes.
        if (this.textRadio.Checked && this.searchTextBox.Text != null &&
                this.searchTextBox.Text.Length < 3
                || this.regexRadio.Checked && this.regexTextBox.Text != null &&
                this.regexTextBox.Text.Length < 3) {
            System.Windows.Forms.MessageBox.Show(
                    StringTable.aun((-1748542847))
                    + 3.ToString());
            this.ResetControls();
            return;
        }

        ignoreCase = false;
        if (this.textRadio.Checked) {
            // The checkbox starts checked (case-sensitive), so ignoreCase is false by default. The
            // same flag decides whether payloads are upper-cased and whether the byte tables
            // ignore case.
            ignoreCase = !this.caseSensitiveCheck.Checked;
            foreach (var payload in this.GeneratePayloads(
                                            this.searchTextBox.Text,
                                            ignoreCase,
                                            System.Linq.Enumerable.OfType<PayloadEncodings>(this.encodingList.CheckedItems))) {
                // Several encodings can yield identical bytes; AddPattern keeps only one entry for
                // each.
                this.AddPattern(payload, patterns, ignoreCase);
            }
        } else if (this.regexRadio.Checked) {
            System.Windows.Forms.MessageBox.Show(
                    StringTable.aun((-1748542722)));
        } else if (this.customRadio.Checked) {
            System.Windows.Forms.MessageBox.Show(
                    StringTable.aun((-1748542919)));
        }

        // A fresh worker per search, so a previous run's cancellation flag does not carry over.
        this.searchWorker = new System.ComponentModel.BackgroundWorker();
        this.searchWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(
                this.RunSearch);
        this.searchWorker.RunWorkerAsync(
                new System.Tuple<
                        System.Collections.Generic.SortedList<string, System.Tuple<byte[], int[],
                                int[]>>,
                        bool,
                        System.Text.RegularExpressions.Regex>(
                        patterns,
                        ignoreCase,
                        regex));
        this.searchWorker.WorkerSupportsCancellation = true;
    }


    /// <summary>
    ///   Detect byte patterns in the payload.
    /// </summary>
    private bool MatchesAnyPattern(
        CaptureRecord record,
        System.Collections.Generic.IList<System.Tuple<byte[],int[],int[]>> patterns,
        bool ignoreCase,
        System.Text.RegularExpressions.Regex regex) {
        // Patterns are tried in the SortedList's key order, and the first one found in the payload
        // ends the check. Each BoyerMoore search reuses the tables built once in AddPattern.
        foreach (var pattern in patterns) {
            if (PacketParser.Utils.BoyerMoore.IndexOf(
                        record.GetPayload(),
                        pattern.Item1,
                        pattern.Item2,
                        pattern.Item3,
                        ignoreCase) >= 0) {
                return (true);
            }
        }

        // The regex sees the payload decoded as ASCII, with one character per byte.
        if (regex != null && !string.IsNullOrEmpty(regex.ToString()) &&
                regex.IsMatch(System.Text.Encoding.ASCII.GetString(record.GetPayload()))) {
            return (true);
        }

        return false;
    }


    private void RunSearch(
        object sender,
        System.ComponentModel.DoWorkEventArgs e) {
        var arguments = (System.Tuple<
                System.Collections.Generic.SortedList<string, System.Tuple<byte[], int[],
                        int[]>>,
                bool,
                System.Text.RegularExpressions.Regex>) e.Argument;
        var patterns = arguments.Item1;
        var ignoreCase = arguments.Item2;
        var regex = arguments.Item3;
        var matches = new System.Collections.Concurrent.ConcurrentBag<FlowUtils.FiveTuple>();

        // Cleared first so the count and snapshot reflect only this run.
        this.flowTimestamps.Clear();

        lock (this.streamSessions) {
            foreach (var file in this.streamSessions.Keys) {
                var ranges = new System.Collections.Generic.SortedList<long, long>();
                // A single range from the file's data offset to long.MaxValue covers everything
                // after the header.
                ranges.Add(file.GetDataOffset(), long.MaxValue);
                // Chunks of records are handed to parallel workers, so record order across chunks
                // is not preserved. Any shared state touched in the body must be thread-safe.
                System.Threading.Tasks.Parallel.ForEach(
                        file.ReadChunks(ranges, 100),
                        delegate (System.Collections.Generic.List<CaptureRecord> records, System.Threading.Tasks.ParallelLoopState loop) {
                            foreach (var record in records) {
                                if (this.MatchesAnyPattern(
                                            record,
                                            patterns.Values,
                                            ignoreCase,
                                            regex)) {
                                    var flow = record.GetFiveTuple();
                                    // TryAdd succeeds for only one record per flow, so each
                                    // matched flow enters the bag once, with its first seen
                                    // timestamp.
                                    if (this.flowTimestamps.TryAdd(
                                                flow,
                                                new System.Collections.Generic.List<System.DateTime>() { record.GetHeader().GetTimestamp() })) {
                                        matches.Add(flow);
                                    } else {
                                        // Keep at most three timestamps with a matched request.
                                        System.Collections.Generic.List<System.DateTime> timestamps;
                                        if (this.flowTimestamps.TryGetValue(flow, out timestamps)) {
                                            // The list itself is not thread-safe, and two workers
                                            // can match records of the same flow at once.
                                            lock (timestamps) {
                                                if (timestamps.Count < 3) {
                                                    timestamps.Add(record.GetHeader().GetTimestamp());
                                                }
                                            }
                                        }
                                    }
                                }

                                // Cancellation is checked after every record, and again after each
                                // file, so Stop takes effect within one record per worker; the
                                // loop then starts no further chunk.
                                if (this.searchWorker.CancellationPending) {
                                    loop.Stop();
                                    break;
                                }
                            }
                        });
                // Parallel.ForEach returns after loop.Stop, so this check stops moving on to the
                // next file.
                if (this.searchWorker.CancellationPending) {
                    break;
                }
            }
        }

        // On cancel, every file's read counter is set back to zero so the next search shows
        // progress from the start.
        if (this.searchWorker.CancellationPending) {
            lock (this.streamSessions) {
                foreach (var file in this.streamSessions.Keys) {
                    file.SetLength(0L);
                }
            }

            try {
                // Controls belong to the UI thread; Invoke marshals the reset there. It throws
                // InvalidOperationException if the window handle is already gone, which is
                // swallowed.
                this.Invoke(new System.Windows.Forms.MethodInvoker(delegate {
                    this.ResetControls();
                }));
            } catch (System.InvalidOperationException) {
            }
        } else {
            try {
                // OK tells the caller that the scan finished; SnapshotFlows then returns the
                // results.
                this.Invoke(new System.Windows.Forms.MethodInvoker(delegate {
                    this.DialogResult =
                        System.Windows.Forms.DialogResult.OK;
                    this.Close();
                    // The worker is still running at this point, so this call reaches CancelAsync
                    // and resets the controls, on the UI thread.
                    this.OnStopClicked(this, e);
                }));
            } catch (System.ObjectDisposedException) {
            }
        }
    }


    /// <summary>
    ///   The byte forms of the search text, one or more for each encoding (upper-cased first
    ///   when the search ignores case).
    /// </summary>
    private System.Collections.Generic.IEnumerable<byte[]> GeneratePayloads(
        string text,
        bool upperCase,
        System.Collections.Generic.IEnumerable<PayloadEncodings> encodings) {
        // The text, the case flag and the checked encodings go to PayloadEncodingIterator, which
        // yields the byte arrays the caller enumerates.
        return new PayloadEncodingIterator(-2) { searchText = text, upperCase = upperCase, encodings = encodings };
    }


    private void AddPattern(
        byte[] payload,
        System.Collections.Generic.SortedList<string, System.Tuple<byte[], int[], int[]>> patterns,
        bool ignoreCase) {
        // The key is the Base64 of the bytes, so equal byte sequences collapse. For example, "abc"
        // in ASCII and in UTF8 are both 61 62 63 and are stored once.
        var key = System.Convert.ToBase64String(payload);
        if (!patterns.ContainsKey(key)) {
            // Both BoyerMoore tables are computed once here and reused for every record in the
            // scan.
            patterns.Add(
                    key,
                    new System.Tuple<byte[],int[],int[]>(
                            payload,
                            PacketParser.Utils.BoyerMoore.MakeByteTable(
                                    payload,
                                    ignoreCase),
                            PacketParser.Utils.BoyerMoore.MakeOffsetTable(
                                    payload)));
        }
    }


    private void OnRegexChecked(
        object sender,
        System.EventArgs e) {
        // Selecting regex mode only shows a message and switches back to text mode, so the search
        // always runs in text mode.
        if (this.regexRadio.Checked) {
            System.Windows.Forms.MessageBox.Show(
                    StringTable.aun((-1748542722)));
            this.regexRadio.Checked = false;
            this.textRadio.Checked = true;
        }
    }


    private void OnTextChecked(object sender, System.EventArgs e) {
        if (this.textRadio.Checked) {
            // The three radios sit in one group box with other controls. These explicit unchecks
            // keep exactly one mode selected.
            if (this.regexRadio.Checked) {
                this.regexRadio.Checked = false;
            }

            if (this.customRadio.Checked) {
                this.customRadio.Checked = false;
            }

            // Only the text-mode inputs stay usable; the regex and custom boxes are disabled.
            this.regexTextBox.Enabled = false;
            this.searchTextBox.Enabled = true;
            this.caseSensitiveCheck.Enabled = true;
            this.encodingList.Enabled = true;
            this.customTextBox.Enabled = false;
            this.searchTextBox.Focus();
        }
    }


    private void OnCustomChecked(
        object sender,
        System.EventArgs e) {
        // Like regex mode, custom mode shows a message and falls back to text mode.
        if (this.customRadio.Checked) {
            System.Windows.Forms.MessageBox.Show(
                    StringTable.aun(
                            (-1748542901)));
            this.customRadio.Checked = false;
            this.textRadio.Checked = true;
        }
    }


    private void OnCustomKeyDown(object sender, System.Windows.Forms.KeyEventArgs e) {
        // Enter starts the search; SuppressKeyPress stops the key from also reaching the TextBox.
        if (e.KeyCode == System.Windows.Forms.Keys.Return) {
            this.OnStartClicked(sender, e);
            e.Handled = true;
            e.SuppressKeyPress = true;
        }
    }


    private void OnPatternTextChanged(
        object sender,
        System.EventArgs e) {
        try {
            // Compiling the pattern is only a validity check; the object is discarded. Any parse
            // error turns the box pink.
            new System.Text.RegularExpressions.Regex(this.regexTextBox.Text);
            this.regexTextBox.BackColor = System.Drawing.Color.LightGreen;
        } catch {
            this.regexTextBox.BackColor = System.Drawing.Color.Pink;
        }
    }


    private void OnPatternEnter(
        object sender,
        System.EventArgs e) {
        this.ClearPatternHint();
    }


    private void ClearPatternHint() {
        // Clears the placeholder only when it is still gray. Text the user typed that happens to
        // equal the placeholder is shown in black and stays.
        if (this.regexTextBox.Text == StringTable.aun((-1748542080)) &&
                this.regexTextBox.ForeColor == System.Drawing.Color.Gray) {
            this.regexTextBox.Text = string.Empty;
            this.regexTextBox.ForeColor = System.Drawing.Color.Black;
        }
    }


    private void OnPatternClick(
        object sender,
        System.EventArgs e) {
        this.ClearPatternHint();
    }


    /// <summary>
    ///   Invoked when pressing enter while focused on the pattern text field.
    ///   Initiates session search.
    /// </summary>
    private void OnSearchKeyDown(
        object sender,
        System.Windows.Forms.KeyEventArgs e) {
        // Wired to both searchTextBox and regexTextBox, so Enter in either starts a search.
        if (e.KeyCode == System.Windows.Forms.Keys.Return) {
            this.OnStartClicked(sender, e);
            e.Handled = true;
            e.SuppressKeyPress = true;
        }
    }


    /// <summary>
    ///   Cancel the search early.
    /// </summary>
    private void OnStopClicked(
        object sender,
        System.EventArgs e) {
        // Controls are re-enabled at once, while the worker may still be finishing its current
        // record. RunSearch sees the flag and may reset the controls again.
        this.ResetControls();
        // IsBusy guards against a stop before any search, or after the worker has ended.
        if (this.searchWorker != null && this.searchWorker.IsBusy) {
            this.searchWorker.CancelAsync();
        }
    }


    private void ResetControls() {
        this.progressTimer.Stop();
        this.stopButton.Enabled = false;
        this.startButton.Enabled = true;
        this.textGroup.Enabled = true;
        this.matchGroup.Enabled = true;

        // Only the input for the selected mode is re-enabled. The other mode boxes keep whatever
        // state they had.
        if (this.textRadio.Checked) {
            this.searchTextBox.Enabled = true;
            this.caseSensitiveCheck.Enabled = true;
            this.encodingList.Enabled = true;
        } else if (this.regexRadio.Checked) {
            this.regexTextBox.Enabled = true;
        } else if (this.customRadio.Checked) {
            this.customTextBox.Enabled = true;
        }
    }


    /// <summary>
    /// Closing the window cancels any running search, so the worker does not keep scanning in the
    /// background.
    /// </summary>
    private void OnFormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e) {
        this.OnStopClicked(sender, e);
    }


    private void OnMatchAllChecked(
        object sender,
        System.EventArgs e) {
        // Whichever of the two radios was just checked stays checked, and the other is cleared.
        if (this.matchAnyRadio.Checked && this.matchAllRadio.Checked) {
            this.matchAnyRadio.Checked = false;
        }
    }


    private void OnMatchAnyChecked(
        object sender,
        System.EventArgs e) {
        if (this.matchAnyRadio.Checked && this.matchAllRadio.Checked) {
            this.matchAllRadio.Checked = false;
        }
    }


    private void OnHelpLinkClicked(
        object sender,
        System.Windows.Forms.LinkLabelLinkClickedEventArgs e) {
        // Marks the link as visited and opens the StringTable target with the system's default
        // handler.
        this.helpLink.LinkVisited = true;
        System.Diagnostics.Process.Start(
                StringTable.aun(
                        (-1748542050)));
    }


    /// <summary>
    ///   Clean up any resources being used.
    /// </summary>
    protected override void Dispose(bool disposing) {
        // Only managed cleanup runs, and only when called from Dispose rather than a finalizer.
        if (disposing && (this.components != null)) {
            this.components.Dispose();
        }

        base.Dispose(disposing);
    }


    #region Windows Form Designer generated code

    /// <summary>
    /// Builds and lays out the controls and wires every event handler used above. Its defaults are
    /// text mode, case-sensitive and match-all. encodingList is sorted and multi-column, and
    /// regexTextBox starts disabled with its gray placeholder.
    /// </summary>
    private void InitializeComponent() {
        System.ComponentModel.ComponentResourceManager resources = new
                System.ComponentModel.ComponentResourceManager(
                        typeof(PayloadEncoderForm));
        this.searchTextBox = new System.Windows.Forms.TextBox();
        this.startButton = new System.Windows.Forms.Button();
        this.encodingList = new System.Windows.Forms.CheckedListBox();
        this.caseSensitiveCheck = new System.Windows.Forms.CheckBox();
        this.regexRadio = new System.Windows.Forms.RadioButton();
        this.textRadio = new System.Windows.Forms.RadioButton();
        this.textGroup = new System.Windows.Forms.GroupBox();
        this.hintLabel = new System.Windows.Forms.Label();
        this.regexTextBox = new System.Windows.Forms.TextBox();
        this.stopButton = new System.Windows.Forms.Button();
        this.progressBar = new System.Windows.Forms.ProgressBar();
        this.statusLabel = new System.Windows.Forms.Label();
        this.countLabel = new System.Windows.Forms.Label();
        this.matchAnyRadio = new System.Windows.Forms.RadioButton();
        this.matchAllRadio = new System.Windows.Forms.RadioButton();
        this.matchGroup = new System.Windows.Forms.GroupBox();
        this.bottomPanel = new System.Windows.Forms.Panel();
        this.customRadio = new System.Windows.Forms.RadioButton();
        this.customTextBox = new System.Windows.Forms.TextBox();
        this.helpLink = new System.Windows.Forms.LinkLabel();
        this.textGroup.SuspendLayout();
        this.matchGroup.SuspendLayout();
        this.bottomPanel.SuspendLayout();
        this.SuspendLayout();

        // searchTextBox
        this.searchTextBox.Anchor = System.Windows.Forms.AnchorStyles.Top
                                                       | System
                                                           .Windows
                                                           .Forms
                                                           .AnchorStyles
                                                           .Left
                                                       | System
                                                           .Windows
                                                           .Forms
                                                           .AnchorStyles
                                                           .Right;
        this.searchTextBox.Location = new System.Drawing.Point(22, 114);
        this.searchTextBox.Name = StringTable.aun((-1748542208));
        this.searchTextBox.Size = new System.Drawing.Size(380, 20);
        this.searchTextBox.TabIndex = 4;
        this.searchTextBox.KeyDown +=
            new System.Windows.Forms.KeyEventHandler(this.OnSearchKeyDown);

        // startButton
        this.startButton.Location = new System.Drawing.Point(10, 77);
        this.startButton.Name = StringTable.aun((-1748542178));
        this.startButton.Size = new System.Drawing.Size(138, 23);
        this.startButton.TabIndex = 7;
        this.startButton.Text = StringTable.aun((-1748542090));
        this.startButton.UseVisualStyleBackColor = true;
        this.startButton.Click +=
            new System.EventHandler(this.OnStartClicked);

        // encodingList
        this.encodingList.Anchor = System.Windows.Forms.AnchorStyles.Top
                                                       | System
                                                           .Windows
                                                           .Forms
                                                           .AnchorStyles
                                                           .Left
                                                       | System
                                                           .Windows
                                                           .Forms
                                                           .AnchorStyles
                                                           .Right;
        this.encodingList.CheckOnClick = true;
        this.encodingList.FormattingEnabled = true;
        this.encodingList.Location = new System.Drawing.Point(22, 181);
        this.encodingList.MultiColumn = true;
        this.encodingList.Name = StringTable.aun((-1748542135));
        this.encodingList.Size = new System.Drawing.Size(380, 124);
        this.encodingList.Sorted = true;
        this.encodingList.TabIndex = 6;

        // caseSensitiveCheck
        this.caseSensitiveCheck.AutoSize = true;
        this.caseSensitiveCheck.Checked = true;
        this.caseSensitiveCheck.CheckState = System.Windows.Forms.CheckState.Checked;
        this.caseSensitiveCheck.Location = new System.Drawing.Point(22, 141);
        this.caseSensitiveCheck.Name = StringTable.aun((-1748542294));
        this.caseSensitiveCheck.Size = new System.Drawing.Size(83, 17);
        this.caseSensitiveCheck.TabIndex = 5;
        this.caseSensitiveCheck.Text = StringTable.aun((-1748542322));
        this.caseSensitiveCheck.UseVisualStyleBackColor = true;

        // regexRadio
        this.regexRadio.AutoSize = true;
        this.regexRadio.Location = new System.Drawing.Point(6, 19);
        this.regexRadio.Name = StringTable.aun((-1748542308));
        this.regexRadio.Size = new System.Drawing.Size(124, 17);
        this.regexRadio.TabIndex = 1;
        this.regexRadio.Text = StringTable.aun((-1748542221));
        this.regexRadio.UseVisualStyleBackColor = true;
        this.regexRadio.CheckedChanged += new System.EventHandler(this.OnRegexChecked);

        // textRadio
        this.textRadio.AutoSize = true;
        this.textRadio.Checked = true;
        this.textRadio.Location = new System.Drawing.Point(6, 91);
        this.textRadio.Name = StringTable.aun((-1748542250));
        this.textRadio.Size = new System.Drawing.Size(78, 17);
        this.textRadio.TabIndex = 3;
        this.textRadio.TabStop = true;
        this.textRadio.Text = StringTable.aun((-1748542424));
        this.textRadio.UseVisualStyleBackColor = true;
        this.textRadio.CheckedChanged += new System.EventHandler(this.OnTextChecked);

        // textGroup
        this.textGroup.Controls.Add(this.helpLink);
        this.textGroup.Controls.Add(this.customTextBox);
        this.textGroup.Controls.Add(this.customRadio);
        this.textGroup.Controls.Add(this.hintLabel);
        this.textGroup.Controls.Add(this.regexTextBox);
        this.textGroup.Controls.Add(this.caseSensitiveCheck);
        this.textGroup.Controls.Add(this.textRadio);
        this.textGroup.Controls.Add(this.regexRadio);
        this.textGroup.Controls.Add(this.encodingList);
        this.textGroup.Controls.Add(this.searchTextBox);
        this.textGroup.Dock = System.Windows.Forms.DockStyle.Fill;
        this.textGroup.Location = new System.Drawing.Point(3, 0);
        this.textGroup.Name = StringTable.aun((-1748546076));
        this.textGroup.Size = new System.Drawing.Size(408, 382);
        this.textGroup.TabIndex = 7;
        this.textGroup.TabStop = false;
        this.textGroup.Text = StringTable.aun((-1748542459));

        // hintLabel
        this.hintLabel.AutoSize = true;
        this.hintLabel.Location = new System.Drawing.Point(22, 165);
        this.hintLabel.Name = StringTable.aun((-1748547068));
        this.hintLabel.Size = new System.Drawing.Size(84, 13);
        this.hintLabel.TabIndex = 8;
        this.hintLabel.Text = StringTable.aun((-1748542443));

        // regexTextBox
        this.regexTextBox.Anchor = System.Windows.Forms.AnchorStyles.Top
                                                       | System
                                                           .Windows
                                                           .Forms
                                                           .AnchorStyles
                                                           .Left
                                                       | System
                                                           .Windows
                                                           .Forms
                                                           .AnchorStyles
                                                           .Right;
        this.regexTextBox.Enabled = false;
        this.regexTextBox.ForeColor = System.Drawing.Color.Gray;
        this.regexTextBox.Location = new System.Drawing.Point(22, 43);
        this.regexTextBox.Name = StringTable.aun((-1748542353));
        this.regexTextBox.Size = new System.Drawing.Size(380, 20);
        this.regexTextBox.TabIndex = 2;
        this.regexTextBox.Text = StringTable.aun((-1748542080));
        this.regexTextBox.Click +=
            new System.EventHandler(this.OnPatternClick);
        this.regexTextBox.TextChanged +=
            new System.EventHandler(this.OnPatternTextChanged);
        this.regexTextBox.Enter += new System.EventHandler(this.OnPatternEnter);
        this.regexTextBox.KeyDown +=
            new System.Windows.Forms.KeyEventHandler(this.OnSearchKeyDown);

        // stopButton
        this.stopButton.Anchor = System.Windows.Forms.AnchorStyles.Top
                                                       | System
                                                           .Windows
                                                           .Forms
                                                           .AnchorStyles
                                                           .Right;
        this.stopButton.Enabled = false;
        this.stopButton.Location = new System.Drawing.Point(271, 77);
        this.stopButton.Name = StringTable.aun((-1748542344));
        this.stopButton.Size = new System.Drawing.Size(89, 23);
        this.stopButton.TabIndex = 8;
        this.stopButton.Text = StringTable.aun((-1748542384));
        this.stopButton.UseVisualStyleBackColor = true;
        this.stopButton.Click +=
            new System.EventHandler(this.OnStopClicked);

        // progressBar
        this.progressBar.Anchor = System.Windows.Forms.AnchorStyles.Top
                                                       | System
                                                           .Windows
                                                           .Forms
                                                           .AnchorStyles
                                                           .Left
                                                       | System
                                                           .Windows
                                                           .Forms
                                                           .AnchorStyles
                                                           .Right;
        this.progressBar.Location = new System.Drawing.Point(10, 106);
        this.progressBar.Name = StringTable.aun((-1748549089));
        this.progressBar.Size = new System.Drawing.Size(356, 23);
        this.progressBar.TabIndex = 9;

        // statusLabel
        this.statusLabel.AutoSize = true;
        this.statusLabel.Location = new System.Drawing.Point(13, 132);
        this.statusLabel.Name = StringTable.aun((-1748548965));
        this.statusLabel.Size = new System.Drawing.Size(81, 13);
        this.statusLabel.TabIndex = 10;
        this.statusLabel.Text = StringTable.aun((-1748541521));

        // countLabel
        this.countLabel.AutoSize = true;
        this.countLabel.Location = new System.Drawing.Point(100, 132);
        this.countLabel.Name = StringTable.aun((-1748541511));
        this.countLabel.Size = new System.Drawing.Size(13, 13);
        this.countLabel.TabIndex = 11;
        this.countLabel.Text = StringTable.aun((-1748549275));

        // matchAnyRadio
        this.matchAnyRadio.AutoSize = true;
        this.matchAnyRadio.Location = new System.Drawing.Point(6, 19);
        this.matchAnyRadio.Name = StringTable.aun((-1748541541));
        this.matchAnyRadio.Size = new System.Drawing.Size(128, 17);
        this.matchAnyRadio.TabIndex = 12;
        this.matchAnyRadio.Text = StringTable.aun((-1748541500));
        this.matchAnyRadio.UseVisualStyleBackColor = true;
        this.matchAnyRadio.CheckedChanged += new System.EventHandler(this.OnMatchAnyChecked);

        // matchAllRadio
        this.matchAllRadio.AutoSize = true;
        this.matchAllRadio.Checked = true;
        this.matchAllRadio.Location = new System.Drawing.Point(6, 42);
        this.matchAllRadio.Name = StringTable.aun((-1748541480));
        this.matchAllRadio.Size = new System.Drawing.Size(141, 17);
        this.matchAllRadio.TabIndex = 13;
        this.matchAllRadio.TabStop = true;
        this.matchAllRadio.Text = StringTable.aun((-1748541694));
        this.matchAllRadio.UseVisualStyleBackColor = true;
        this.matchAllRadio.CheckedChanged += new System.EventHandler(this.OnMatchAllChecked);

        // matchGroup
        this.matchGroup.Controls.Add(this.matchAnyRadio);
        this.matchGroup.Controls.Add(this.matchAllRadio);
        this.matchGroup.Location = new System.Drawing.Point(10, 3);
        this.matchGroup.Name = StringTable.aun((-1748541596));
        this.matchGroup.Size = new System.Drawing.Size(390, 68);
        this.matchGroup.TabIndex = 14;
        this.matchGroup.TabStop = false;
        this.matchGroup.Text = StringTable.aun((-1748541571));

        // bottomPanel
        this.bottomPanel.Controls.Add(this.matchGroup);
        this.bottomPanel.Controls.Add(this.startButton);
        this.bottomPanel.Controls.Add(this.countLabel);
        this.bottomPanel.Controls.Add(this.stopButton);
        this.bottomPanel.Controls.Add(this.statusLabel);
        this.bottomPanel.Controls.Add(this.progressBar);
        this.bottomPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
        this.bottomPanel.Location = new System.Drawing.Point(3, 382);
        this.bottomPanel.Name = StringTable.aun((-1748546823));
        this.bottomPanel.Size = new System.Drawing.Size(408, 154);
        this.bottomPanel.TabIndex = 15;

        // customRadio
        this.customRadio.AutoSize = true;
        this.customRadio.Location = new System.Drawing.Point(6, 325);
        this.customRadio.Name = StringTable.aun((-1748541618));
        this.customRadio.Size = new System.Drawing.Size(151, 17);
        this.customRadio.TabIndex = 9;
        this.customRadio.TabStop = true;
        this.customRadio.Text = StringTable.aun((-1748541789));
        this.customRadio.UseVisualStyleBackColor = true;
        this.customRadio.CheckedChanged += new System.EventHandler(this.OnCustomChecked);

        // customTextBox
        this.customTextBox.Anchor = System.Windows.Forms.AnchorStyles.Top
                                                       | System
                                                           .Windows
                                                           .Forms
                                                           .AnchorStyles
                                                           .Left
                                                       | System
                                                           .Windows
                                                           .Forms
                                                           .AnchorStyles
                                                           .Right;
        this.customTextBox.Enabled = false;
        this.customTextBox.Location = new System.Drawing.Point(22, 348);
        this.customTextBox.Name = StringTable.aun((-1748541824));
        this.customTextBox.Size = new System.Drawing.Size(380, 20);
        this.customTextBox.TabIndex = 10;
        this.customTextBox.KeyDown +=
            new System.Windows.Forms.KeyEventHandler(this.OnCustomKeyDown);

        // helpLink
        this.helpLink.AutoSize = true;
        this.helpLink.Location = new System.Drawing.Point(163, 327);
        this.helpLink.Name = StringTable.aun((-1748541793));
        this.helpLink.Size = new System.Drawing.Size(109, 13);
        this.helpLink.TabIndex = 11;
        this.helpLink.TabStop = true;
        this.helpLink.Text = StringTable.aun((-1748541699));
        this.helpLink.LinkClicked +=
            new System.Windows.Forms.LinkLabelLinkClickedEventHandler(
                    this.OnHelpLinkClicked);

        // PayloadEncoderForm
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.ClientSize = new System.Drawing.Size(414, 536);
        this.Controls.Add(this.textGroup);
        this.Controls.Add(this.bottomPanel);
        this.FormBorderStyle = System.Windows.Forms.FormBorderStyle
                .FixedSingle;
        this.Icon = (System.Drawing.Icon) resources.GetObject(
                StringTable.aun(
                        (-1748549210)));
        this.MaximizeBox = false;
        this.MinimizeBox = false;
        this.Name = StringTable.aun((-1748541744));
        this.Padding = new System.Windows.Forms.Padding(
                3,
                0,
                3,
                0);
        this.Text = StringTable.aun((-1748541917));
        this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(
                this.OnFormClosing);
        this.textGroup.ResumeLayout(false);
        this.textGroup.PerformLayout();
        this.matchGroup.ResumeLayout(false);
        this.matchGroup.PerformLayout();
        this.bottomPanel.ResumeLayout(false);
        this.bottomPanel.PerformLayout();
        this.ResumeLayout(false);
    }


    #endregion
}
