/// <summary>
/// A form for manual input of a flow.
/// </summary>
public sealed class FlowListForm : System.Windows.Forms.Form
{
    /// <summary>
    /// Protocol value used while the protocol of a flow is still unknown.
    /// </summary>
    private const PacketParser.Packets.IPv4Packet.RFC1700Protocols UnknownProtocol = (PacketParser.Packets.IPv4Packet.RFC1700Protocols)255;

    /// <summary>
    /// Initial text.
    /// </summary>
    readonly string initialText = StringTable.aun(-1748541870) + System.Environment.NewLine+StringTable.aun(-1748545132) + System.Environment.NewLine+System.Environment.NewLine+StringTable.aun(-1748545243) + System.Environment.NewLine+StringTable.aun(-1748545278) + System.Environment.NewLine+StringTable.aun(-1748545250) + System.Environment.NewLine+StringTable.aun(-1748545158) + System.Environment.NewLine+StringTable.aun(-1748545196) + System.Environment.NewLine+StringTable.aun(-1748545357) + System.Environment.NewLine+StringTable.aun(-1748545395) + System.Environment.NewLine+StringTable.aun(-1748545310);

    /// <summary>
    /// Parsed flows.
    /// </summary>
    System.Collections.Generic.HashSet<FlowUtils.FiveTuple> flows;

    /// <summary>
    /// A form for manual input of a flow.
    /// </summary>
public FlowListForm() : base()
    {
        this.InitializeComponent();
        // The flow set is created before the placeholder text is assigned, because that assignment
        // fires TextChanged and ParseFlows clears and fills this set.
        this.flows = new System.Collections.Generic.HashSet<FlowUtils.FiveTuple>();
        this.textBox1.Text = this.initialText;
        // ParseFlows turns the text black, so gray is set after the assignment to mark the
        // placeholder; textBox1_Enter later clears the box only while it still holds exactly this
        // text.
        this.textBox1.ForeColor = System.Drawing.Color.Gray;
    }

    /// <summary>
    /// Gets the parsed flow information.
    /// </summary>
    /// <returns>A hash set containing the flows.</returns>
public System.Collections.Generic.HashSet<FlowUtils.FiveTuple> GetFlowTuples()
    {
        // Returns the form's own set rather than a copy, so every later parse clears and refills
        // the instance a caller already holds.
        return this.flows;
    }

    /// <summary>
    /// Parses the flows from the text box, and generates flow information.
    /// </summary>
private void textBox1_TextChanged(object sender, System.EventArgs e)
    {
        using System.IO.StringReader reader = new System.IO.StringReader(this.textBox1.Text);
        // Every edit re-parses the whole text; showText is false so the box is not rewritten while
        // the user types.
        this.ParseFlows(reader, false);
    }

    /// <summary>
    /// Parses the flows from a text file, and generates flow information.
    /// </summary>
private void ParseFile(string path, bool showText)
    {
        System.IO.StreamReader opened;
        try
        {
            // Only IO and access errors are caught below; any other exception from opening the
            // path reaches the caller.
            opened = new System.IO.StreamReader(path);
        }
        catch (System.Exception ex) when (ex is System.IO.IOException || ex is System.UnauthorizedAccessException)
        {
            // A folder or a locked or unreadable file is told, and the flows stay as they were.
            System.Windows.Forms.MessageBox.Show(ex.Message);
            return;
        }
        using System.IO.StreamReader reader = opened;
        // showText true makes ParseFlows also copy the file's lines into the text box.
        this.ParseFlows(reader, showText);
    }

    /// <summary>
    /// Parses the flows from a text stream, and generates flow information.
    /// </summary>
private void ParseFlows(System.IO.TextReader reader, bool showText)
    {
        // The wait cursor is restored at the end of this method, and FlowListForm_FormClosing also
        // resets it.
        this.Cursor = System.Windows.Forms.Cursors.WaitCursor;
        // Text that has been parsed is shown in black, ending the gray placeholder look.
        if (this.textBox1.ForeColor != System.Drawing.Color.Black)
        {
            this.textBox1.ForeColor = System.Drawing.Color.Black;
        }
        if (showText)
        {
            // The handler is detached so that clearing the box now and filling it after the loop
            // do not start nested parses; it is attached again once the new text is in place.
            this.textBox1.TextChanged -= new System.EventHandler(this.textBox1_TextChanged);
            this.textBox1.Clear();
            // Lets the cleared box repaint before a possibly long file is read.
            System.Windows.Forms.Application.DoEvents();
        }
        string line;
        PacketParser.Packets.IPv4Packet.RFC1700Protocols protocol;
        System.Net.IPEndPoint firstEndPoint, secondEndPoint;
        FlowUtils.FiveTuple lastTuple;
        System.Collections.Generic.List<FlowUtils.FiveTuple> parsed = new System.Collections.Generic.List<FlowUtils.FiveTuple>();
        // Each call replaces the flows completely; nothing carries over from the previous text.
        this.flows.Clear();
        // lastTuple links a tuple to following lines that carry only a protocol keyword, and never
        // reaches across calls.
        lastTuple = null;
        System.Net.IPAddress address;
        ushort port;
        System.Text.StringBuilder text = new System.Text.StringBuilder();
        System.Text.RegularExpressions.Regex tcpRegex, udpRegex, sctpRegex, icmpRegex;
        FlowUtils.FiveTuple tuple;
        System.Text.RegularExpressions.Regex pattern1, pattern2, pattern3, pattern4, pattern5, pattern6, pattern7, pattern8;
        while ((line = reader.ReadLine()) != null)
        {
            if (showText)
            {
                // Lines are collected only when they will be written back to the box.
                text.AppendLine(line);
            }
            firstEndPoint = null;
            secondEndPoint = null;
            // Each line starts with no endpoints and the unknown protocol value 255.
            protocol = UnknownProtocol;

            // The eight address patterns are built again for every line and tried in list order.
            var patterns = new System.Collections.Generic.List<System.Text.RegularExpressions.Regex>();
            pattern1 = new System.Text.RegularExpressions.Regex(StringTable.aun(-1748545344));
            patterns.Add(pattern1);
            pattern2 = new System.Text.RegularExpressions.Regex(StringTable.aun(-1748544586));
            patterns.Add(pattern2);
            pattern3 = new System.Text.RegularExpressions.Regex(StringTable.aun(-1748544721));
            patterns.Add(pattern3);
            pattern4 = new System.Text.RegularExpressions.Regex(StringTable.aun(-1748544833));
            patterns.Add(pattern4);
            pattern5 = new System.Text.RegularExpressions.Regex(StringTable.aun(-1748544996));
            patterns.Add(pattern5);
            pattern6 = new System.Text.RegularExpressions.Regex(StringTable.aun(-1748544118));
            patterns.Add(pattern6);
            pattern7 = new System.Text.RegularExpressions.Regex(StringTable.aun(-1748544048));
            patterns.Add(pattern7);
            pattern8 = new System.Text.RegularExpressions.Regex(StringTable.aun(-1748544153));
            patterns.Add(pattern8);
            foreach (var regex in patterns)
            {
                if (regex.IsMatch(line))
                {
                    // Every match of a matching pattern is scanned; each match can offer two
                    // address and port group pairs, and endpoints fill the first free slot, so any
                    // after the second are ignored.
                    foreach (System.Text.RegularExpressions.Match match in regex.Matches(line))
                    {
                        // First or second address
                        if (System.Net.IPAddress.TryParse(match.Groups[StringTable.aun(-1748544340)].Value, out address) && ushort.TryParse(match.Groups[StringTable.aun(-1748544334)].Value, out port))
                        {
                            // A pair counts only if the address parses and the port fits a ushort,
                            // 0 to 65535, so a port such as 70000 drops the whole pair.
                            if (firstEndPoint == null)
                            {
                                firstEndPoint = new System.Net.IPEndPoint(address, port);
                            }
                            else if (secondEndPoint == null)
                            {
                                secondEndPoint = new System.Net.IPEndPoint(address, port);
                            }
                        }
                        // Second address group in the same match
                        if (System.Net.IPAddress.TryParse(match.Groups[StringTable.aun(-1748544378)].Value, out address) && ushort.TryParse(match.Groups[StringTable.aun(-1748544372)].Value, out port))
                        {
                            if (firstEndPoint == null)
                            {
                                firstEndPoint = new System.Net.IPEndPoint(address, port);
                            }
                            else if (secondEndPoint == null)
                            {
                                secondEndPoint = new System.Net.IPEndPoint(address, port);
                            }
                        }

                        // Determine protocol
                        if (match.Groups[StringTable.aun(-1748544368)].Value.Equals(StringTable.aun(-1748544368), System.StringComparison.InvariantCultureIgnoreCase) || match.Groups[StringTable.aun(-1748544368)].Value.Equals(StringTable.aun(-1748544282), System.StringComparison.InvariantCultureIgnoreCase))
                        {
                            // Reached when the match's TCP group holds one of two accepted
                            // spellings, compared ignoring case; a later match in the same line
                            // may overwrite this protocol.
                            protocol = PacketParser.Packets.IPv4Packet.RFC1700Protocols.TCP;
                        }
                        else if (match.Groups[StringTable.aun(-1748544274)].Value.Equals(StringTable.aun(-1748544274), System.StringComparison.InvariantCultureIgnoreCase) || match.Groups[StringTable.aun(-1748544274)].Value.Equals(StringTable.aun(-1748544268), System.StringComparison.InvariantCultureIgnoreCase))
                        {
                            protocol = PacketParser.Packets.IPv4Packet.RFC1700Protocols.UDP;
                        }
                        else if (match.Groups[StringTable.aun(-1748544260)].Value.Equals(StringTable.aun(-1748544260), System.StringComparison.InvariantCultureIgnoreCase))
                        {
                            protocol = PacketParser.Packets.IPv4Packet.RFC1700Protocols.SCTP;
                        }
                        else if (match.Groups[StringTable.aun(-1748544317)].Value.Equals(StringTable.aun(-1748544317), System.StringComparison.InvariantCultureIgnoreCase))
                        {
                            protocol = PacketParser.Packets.IPv4Packet.RFC1700Protocols.ICMP;
                        }
                    }
                    // Exit early if IP tuple was found
                    if (firstEndPoint != null && secondEndPoint != null)
                    {
                        // Stops trying further patterns only when both endpoints are known; a
                        // pattern that yields one endpoint leaves the second to the next pattern,
                        // so the two can come from different patterns.
                        break;
                    }
                }
            }
            // Check if we should try to find protocol in next string
            tcpRegex = new System.Text.RegularExpressions.Regex(StringTable.aun(-1748544298), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            udpRegex = new System.Text.RegularExpressions.Regex(StringTable.aun(-1748544296), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            sctpRegex = new System.Text.RegularExpressions.Regex(StringTable.aun(-1748544470), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            icmpRegex = new System.Text.RegularExpressions.Regex(StringTable.aun(-1748544451), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            // A line with just one endpoint neither adds a tuple nor changes lastTuple.
            if (firstEndPoint != null && secondEndPoint != null)
            {
                if (protocol == UnknownProtocol)
                {
                    // Searching the whole line for keywords is only a fallback when no pattern
                    // group named a protocol; the first of the TCP, UDP, SCTP and ICMP patterns
                    // that matches wins.
                    if (tcpRegex.IsMatch(line))
                    {
                        protocol = PacketParser.Packets.IPv4Packet.RFC1700Protocols.TCP;
                    }
                    else if (udpRegex.IsMatch(line))
                    {
                        protocol = PacketParser.Packets.IPv4Packet.RFC1700Protocols.UDP;
                    }
                    else if (sctpRegex.IsMatch(line))
                    {
                        protocol = PacketParser.Packets.IPv4Packet.RFC1700Protocols.SCTP;
                    }
                    else if (icmpRegex.IsMatch(line))
                    {
                        protocol = PacketParser.Packets.IPv4Packet.RFC1700Protocols.ICMP;
                    }
                }

                // A tuple whose protocol is still unknown stays in the list and can receive a
                // protocol from a later line.
                tuple = new FlowUtils.FiveTuple(firstEndPoint, secondEndPoint, protocol, null);
                lastTuple = tuple;
                // Add a five-tuple if both IP addresses are found
                parsed.Add(tuple);
            }
            else if (firstEndPoint == null && secondEndPoint == null && lastTuple != null && lastTuple.Protocol == UnknownProtocol)
            {
                // A line with no endpoints may name the protocol for the last tuple, as long as
                // that tuple's protocol is still unknown; lines in between with one endpoint do
                // not break this link.
                if (tcpRegex.IsMatch(line))
                {
                    lastTuple.TrySetProtocol(PacketParser.Packets.IPv4Packet.RFC1700Protocols.TCP);
                }
                else if (udpRegex.IsMatch(line))
                {
                    lastTuple.TrySetProtocol(PacketParser.Packets.IPv4Packet.RFC1700Protocols.UDP);
                }
                else if (sctpRegex.IsMatch(line))
                {
                    lastTuple.TrySetProtocol(PacketParser.Packets.IPv4Packet.RFC1700Protocols.SCTP);
                }
                else if (icmpRegex.IsMatch(line))
                {
                    lastTuple.TrySetProtocol(PacketParser.Packets.IPv4Packet.RFC1700Protocols.ICMP);
                }
            }
        }
        reader.Close();
        // Tuples go into the set only after all lines are read, once later lines have had their
        // chance to set a tuple's protocol.
        foreach (FlowUtils.FiveTuple t in parsed)
        {
            // Equal tuples are kept once, and the first occurrence is the one that stays.
            if (!this.flows.Contains(t))
            {
                this.flows.Add(t);
            }
        }
        parsed.Clear();
        if (showText)
        {
            // Writing the collected lines back does not re-parse, since the handler is still
            // detached.
            this.textBox1.Text = text.ToString();
            this.textBox1.TextChanged += new System.EventHandler(this.textBox1_TextChanged);
        }
        // The list is rebuilt from scratch on every parse.
        this.listView1.Items.Clear();
        if (this.flows.Count > 0)
        {
            foreach (FlowUtils.FiveTuple flow in this.flows)
            {
                // Rows follow the set's enumeration order, not input order, and the columns take
                // the small endpoint, the big endpoint and the protocol rather than the order
                // endpoints appeared in the line.
                System.Windows.Forms.ListViewItem item = this.listView1.Items.Add(flow.EndPointSmall.Address.ToString());
                item.SubItems.Add(flow.EndPointSmall.Port.ToString());
                item.SubItems.Add(flow.EndPointBig.Address.ToString());
                item.SubItems.Add(flow.EndPointBig.Port.ToString());
                item.SubItems.Add(flow.Protocol.ToString());
            }
        }
        this.Cursor = System.Windows.Forms.Cursors.Default;
    }

    /// <summary>
    /// Dismisses the form and returns OK.
    /// </summary>
private void btnOk_Click(object sender, System.EventArgs e)
    {
        // Sets the result that the caller of ShowDialog reads, then closes.
        this.DialogResult = System.Windows.Forms.DialogResult.OK;
        this.Close();
    }

    /// <summary>
    /// Dismisses the form and returns Cancel.
    /// </summary>
private void btnCancel_Click(object sender, System.EventArgs e)
    {
        this.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        this.Close();
    }

    /// <summary>
    /// Handles special key presses in the text box.
    /// </summary>
private void textBox1_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
    {
        // & on two bools evaluates both sides, and == binds tighter, so this reads as Control held
        // and the key being A.
        if (e.Control & e.KeyCode == System.Windows.Forms.Keys.A)
        {
            this.textBox1.SelectAll();
        }
    }

    /// <summary>
    /// Opens the file selection dialog and reads the selected file.
    /// </summary>
private void btnOpen_Click(object sender, System.EventArgs e)
    {
        if (this.openFileDialog1.ShowDialog(this) == System.Windows.Forms.DialogResult.OK)
        {
            // The chosen file's text replaces the box contents and its flows replace the current
            // set.
            this.ParseFile(this.openFileDialog1.FileName, true);
        }
    }

    /// <summary>
    /// Ensure wait cursor is not shown after form is closed.
    /// </summary>
private void FlowListForm_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
    {
        this.Cursor = System.Windows.Forms.Cursors.Default;
    }

    /// <summary>
    /// Handles drag and drop actions.
    /// </summary>
private void FlowListForm_DragDrop(object sender, System.Windows.Forms.DragEventArgs e)
    {
        if (e.Data.GetDataPresent(System.Windows.Forms.DataFormats.FileDrop))
        {
            // FileDrop data is an array of paths; a null or empty array leaves the flows
            // untouched.
            string[] files = (string[])e.Data.GetData(System.Windows.Forms.DataFormats.FileDrop);
            if (files != null && files.Length > 0)
            {
                // Only show data from first file
                this.ParseFile(files[0], true);
            }
        }
    }

    /// <summary>
    /// Handles drag and drop actions.
    /// </summary>
private void FlowListForm_DragEnter(object sender, System.Windows.Forms.DragEventArgs e)
    {
        if (e.Data.GetDataPresent(System.Windows.Forms.DataFormats.FileDrop))
        {
            // Offering Copy only for file drops means other dragged data is refused and DragDrop
            // is not raised for it.
            e.Effect = System.Windows.Forms.DragDropEffects.Copy;
        }
        else
        {
            e.Effect = System.Windows.Forms.DragDropEffects.None;
        }
    }

    /// <summary>
    /// Handles default text in the text box.
    /// </summary>
private void textBox1_Enter(object sender, System.EventArgs e)
    {
        // Clearing the untouched placeholder fires TextChanged, so ParseFlows runs on empty text,
        // any flows read from the placeholder are dropped and the list is emptied.
        if (this.textBox1.Text == this.initialText)
        {
            this.textBox1.Clear();
        }
    }

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
protected override void Dispose(bool disposing)
    {
        // Only managed disposal releases the components container; base.Dispose runs in every
        // case.
        if (disposing && (this.components != null))
        {
            this.components.Dispose();
        }
        base.Dispose(disposing);
    }
    private System.ComponentModel.IContainer components;

    /// <summary>
    /// Builds the layout: the text box fills the top panel and the list view the bottom panel of a
    /// horizontal split, with buttons anchored below. TextChanged is attached after the designer
    /// text is set, so that assignment does not parse, and AllowDrop enables the drag handlers.
    /// </summary>
    private void InitializeComponent()
    {
        System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FlowListForm));
        this.textBox1 = new System.Windows.Forms.TextBox();
        this.listView1 = new System.Windows.Forms.ListView();
        this.columnHeaderSrcIP = new System.Windows.Forms.ColumnHeader();
        this.columnHeaderSrcPort = new System.Windows.Forms.ColumnHeader();
        this.columnHeaderDstIP = new System.Windows.Forms.ColumnHeader();
        this.columnHeaderDstPort = new System.Windows.Forms.ColumnHeader();
        this.columnHeaderProtocol = new System.Windows.Forms.ColumnHeader();
        this.btnOk = new System.Windows.Forms.Button();
        this.btnCancel = new System.Windows.Forms.Button();
        this.splitContainer1 = new System.Windows.Forms.SplitContainer();
        this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
        this.btnOpen = new System.Windows.Forms.Button();
        ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
        this.splitContainer1.Panel1.SuspendLayout();
        this.splitContainer1.Panel2.SuspendLayout();
        this.splitContainer1.SuspendLayout();
        this.SuspendLayout();
        // 
        // textBox1
        // 
        this.textBox1.AcceptsReturn = true;
        this.textBox1.AcceptsTab = true;
        this.textBox1.Dock = System.Windows.Forms.DockStyle.Fill;
        this.textBox1.Location = new System.Drawing.Point(0, 0);
        this.textBox1.MaxLength = 1000000;
        this.textBox1.Multiline = true;
        this.textBox1.Name = StringTable.aun(-1748544500);
        this.textBox1.ScrollBars = System.Windows.Forms.ScrollBars.Both;
        this.textBox1.Size = new System.Drawing.Size(533, 174);
        this.textBox1.TabIndex = 0;
        this.textBox1.Text = StringTable.aun(-1748544485);
        this.textBox1.WordWrap = false;
        this.textBox1.TextChanged += new System.EventHandler(this.textBox1_TextChanged);
        this.textBox1.Enter += new System.EventHandler(this.textBox1_Enter);
        this.textBox1.KeyDown += new System.Windows.Forms.KeyEventHandler(this.textBox1_KeyDown);
        // 
        // listView1
        // 
        this.listView1.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] { this.columnHeaderSrcIP, this.columnHeaderSrcPort, this.columnHeaderDstIP, this.columnHeaderDstPort, this.columnHeaderProtocol });
        this.listView1.Dock = System.Windows.Forms.DockStyle.Fill;
        this.listView1.FullRowSelect = true;
        this.listView1.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
        this.listView1.Location = new System.Drawing.Point(0, 0);
        this.listView1.MultiSelect = false;
        this.listView1.Name = StringTable.aun(-1748543589);
        this.listView1.ShowGroups = false;
        this.listView1.Size = new System.Drawing.Size(533, 170);
        this.listView1.TabIndex = 2;
        this.listView1.UseCompatibleStateImageBehavior = false;
        this.listView1.View = System.Windows.Forms.View.Details;
        // 
        // columnHeaderSrcIP
        // 
        this.columnHeaderSrcIP.Text = StringTable.aun(-1748543509);
        this.columnHeaderSrcIP.Width = 100;
        // 
        // columnHeaderSrcPort
        // 
        this.columnHeaderSrcPort.Text = StringTable.aun(-1748543490);
        this.columnHeaderSrcPort.Width = 100;
        // 
        // columnHeaderDstIP
        // 
        this.columnHeaderDstIP.Text = StringTable.aun(-1748543549);
        this.columnHeaderDstIP.Width = 100;
        // 
        // columnHeaderDstPort
        // 
        this.columnHeaderDstPort.Text = StringTable.aun(-1748543530);
        this.columnHeaderDstPort.Width = 100;
        // 
        // columnHeaderProtocol
        // 
        this.columnHeaderProtocol.Text = StringTable.aun(-1748543525);
        this.columnHeaderProtocol.Width = 100;
        // 
        // btnOk
        // 
        this.btnOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
        this.btnOk.Location = new System.Drawing.Point(389, 366);
        this.btnOk.Name = StringTable.aun(-1748543702);
        this.btnOk.Size = new System.Drawing.Size(75, 23);
        this.btnOk.TabIndex = 3;
        this.btnOk.Text = StringTable.aun(-1748543683);
        this.btnOk.UseVisualStyleBackColor = true;
        this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
        // 
        // btnCancel
        // 
        this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
        this.btnCancel.Location = new System.Drawing.Point(470, 366);
        this.btnCancel.Name = StringTable.aun(-1748543742);
        this.btnCancel.Size = new System.Drawing.Size(75, 23);
        this.btnCancel.TabIndex = 4;
        this.btnCancel.Text = StringTable.aun(-1748543727);
        this.btnCancel.UseVisualStyleBackColor = true;
        this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
        // 
        // splitContainer1
        // 
        this.splitContainer1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
        this.splitContainer1.Location = new System.Drawing.Point(12, 12);
        this.splitContainer1.Name = StringTable.aun(-1748543646);
        this.splitContainer1.Orientation = System.Windows.Forms.Orientation.Horizontal;
        // 
        // splitContainer1.Panel1
        // 
        this.splitContainer1.Panel1.Controls.Add(this.textBox1);
        // 
        // splitContainer1.Panel2
        // 
        this.splitContainer1.Panel2.Controls.Add(this.listView1);
        this.splitContainer1.Size = new System.Drawing.Size(533, 348);
        this.splitContainer1.SplitterDistance = 174;
        this.splitContainer1.TabIndex = 5;
        // 
        // openFileDialog1
        // 
        this.openFileDialog1.FileName = StringTable.aun(-1748543620);
        // 
        // btnOpen
        // 
        this.btnOpen.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
        this.btnOpen.Location = new System.Drawing.Point(13, 366);
        this.btnOpen.Name = StringTable.aun(-1748543658);
        this.btnOpen.Size = new System.Drawing.Size(94, 23);
        this.btnOpen.TabIndex = 6;
        this.btnOpen.Text = StringTable.aun(-1748543826);
        this.btnOpen.UseVisualStyleBackColor = true;
        this.btnOpen.Click += new System.EventHandler(this.btnOpen_Click);
        // 
        // FlowListForm
        // 
        this.AllowDrop = true;
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.ClientSize = new System.Drawing.Size(557, 401);
        this.Controls.Add(this.btnOpen);
        this.Controls.Add(this.splitContainer1);
        this.Controls.Add(this.btnCancel);
        this.Controls.Add(this.btnOk);
        this.Icon = (System.Drawing.Icon)resources.GetObject(StringTable.aun(-1748549210));
        this.Name = StringTable.aun(-1748543814);
        this.Text = StringTable.aun(-1748543851);
        this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FlowListForm_FormClosing);
        this.DragDrop += new System.Windows.Forms.DragEventHandler(this.FlowListForm_DragDrop);
        this.DragEnter += new System.Windows.Forms.DragEventHandler(this.FlowListForm_DragEnter);
        this.splitContainer1.Panel1.ResumeLayout(false);
        this.splitContainer1.Panel1.PerformLayout();
        this.splitContainer1.Panel2.ResumeLayout(false);
        ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
        this.splitContainer1.ResumeLayout(false);
        this.ResumeLayout(false);
    }

    /// <summary>
    /// Controls created by InitializeComponent: textBox1 holds the raw input, listView1 one row per
    /// flow, and openFileDialog1 serves btnOpen.
    /// </summary>
    private System.Windows.Forms.TextBox textBox1;
    private System.Windows.Forms.ListView listView1;
    private System.Windows.Forms.Button btnOk;
    private System.Windows.Forms.ColumnHeader columnHeaderSrcIP;
    private System.Windows.Forms.ColumnHeader columnHeaderSrcPort;
    private System.Windows.Forms.ColumnHeader columnHeaderDstIP;
    private System.Windows.Forms.ColumnHeader columnHeaderDstPort;
    private System.Windows.Forms.ColumnHeader columnHeaderProtocol;
    private System.Windows.Forms.Button btnCancel;
    private System.Windows.Forms.SplitContainer splitContainer1;
    private System.Windows.Forms.OpenFileDialog openFileDialog1;
    private System.Windows.Forms.Button btnOpen;
}
