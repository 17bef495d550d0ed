/*
 * Shows one network flow in a window: a header with the flow's endpoints, times, byte count and
 * best protocol match, and a transcript box listing the flow's packet payloads, coloured by
 * direction. The constructor fills the header from the IFlowListener and renders the transcript,
 * and changing the encoding or the limit renders it again by replaying the flow's packets from its
 * capture files through GetPackets. Once the picture box has its handle, a background task builds
 * a capture file for the flow, which the picture can then drag out or open. For TCP flows, the
 * export buttons reassemble one direction's payload and write those bytes to a chosen file.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using System.Drawing;
using System.Data;
using System.IO;
using System.Runtime.Caching;
using System.Text;
using SharedUtils.Utils;
using PacketParser;
using PacketParser.Packets;
using PacketParser.Utils;
using FlowUtils;

public sealed partial class FlowTranscriptForm : Form
{
    /// <summary>
    /// Source of every value shown. It stays null until the constructor assigns it, so
    /// RenderTranscript and GetPackets do nothing before then.
    /// </summary>
    private IFlowListener Flow;

    /// <summary>
    /// The flow's initiating endpoint, shown in the client row and used as the source host for
    /// client-to-server export.
    /// </summary>
    private IPEndPoint LocalEndPoint;

    /// <summary>
    /// Whichever five-tuple endpoint is not the initiator.
    /// </summary>
    private IPEndPoint RemoteEndPoint;

    /// <summary>
    /// Receives StartProcess requests when the capture picture is double-clicked.
    /// </summary>
    private MainForm ShellHost;

    private IContainer Components = null;

    private Label ClientCaption;

    private Label ServerCaption;

    private Label StartTimeCaption;

    private Label TotalBytesCaption;

    private Label DurationCaption;

    private Label LocalAddressLabel;

    private Label RemoteAddressLabel;

    private Label StartTimeLabel;

    private Label DurationLabel;

    private Label TotalBytesLabel;

    private ComboBox EncodingBox;

    private Label EncodingCaption;

    private NumericUpDown LimitBox;

    private Label LimitCaption;

    private Label IdentificationCaption;

    private Label IdentificationLabel;

    /// <summary>
    /// Its Tag holds the CaptureFile once the background task has built it, and is null before
    /// that; the mouse handlers test the Tag to decide what to do.
    /// </summary>
    private PictureBox DragImage;

    private RichTextBox TranscriptBox;

    private Label EndTimeCaption;

    private Label EndTimeLabel;

    private NumericUpDown FontSizeBox;

    private Label FontSizeCaption;

    private Panel HeaderPanel;

    private Button ServerExportButton;

    private Button ClientExportButton;

    private SaveFileDialog ExportDialog;
    /// <summary>
    /// The combo box lists these values in declaration order, and the constructor preselects Ascii.
    /// </summary>
    internal enum TranscriptEncoding
    {
        Ascii,
        UTF8,
        Hex,
        Time_Hex_ASCII,
        /// <summary>
        /// Like Time_Hex_ASCII, but it also renders zero-length records and pads each record with
        /// labelled rows for direction, hop limit and, for TCP, flags, sequence and acknowledgment
        /// numbers.
        /// </summary>
        Time_Hex_ASCII_Extra
    }
    public FlowTranscriptForm(IFlowListener flow, MainForm mainForm)
    {
        string euq;
        // The constructor throws before any control is built when this setting cannot be read.
        if (!LicenseInfo.GetInstance().TryGetSetting(out euq)) {
            throw new Exception(StringTable.Get(-1748542794));
        }
        this.InitializeComponent();
        // Replaces the designer's font with a monospace font at the size box's starting value.
        this.OnFontSizeChanged(this, null);
        this.TranscriptBox.Focus();
        this.Text = StringTable.Get(-1748556719) + flow;
        this.ShellHost = mainForm;
        this.LocalAddressLabel.BackColor = FlowTranscriptForm.Palette.ClientColor;
        this.RemoteAddressLabel.BackColor = FlowTranscriptForm.Palette.ServerColor;
        foreach (FlowTranscriptForm.TranscriptEncoding encoding in Enum.GetValues(typeof(FlowTranscriptForm.TranscriptEncoding)))
        {
            this.EncodingBox.Items.Add(encoding);
        }
        // Selecting an item raises SelectedIndexChanged and so calls RenderTranscript, but Flow is
        // still null here, so that call returns at once; the real render happens at the end of the
        // constructor.
        this.EncodingBox.SelectedItem = FlowTranscriptForm.TranscriptEncoding.Ascii;
        this.Flow = flow;
        this.LocalEndPoint = this.Flow.InitiatingEndPoint;
        // The five-tuple stores its endpoints as small and big rather than by role, so the remote
        // side is whichever of the two is not the initiator.
        if (this.Flow.FiveTuple.EndPointSmall.Equals(this.LocalEndPoint)) {
            this.RemoteEndPoint = this.Flow.FiveTuple.EndPointBig;
        }
        else {
            this.RemoteEndPoint = this.Flow.FiveTuple.EndPointSmall;
        }
        this.LocalAddressLabel.Text = string.Concat(new object[]
        {
            this.LocalEndPoint.Address.ToString(),
            StringTable.Get(-1748540279),
            this.Flow.FiveTuple.Protocol.ToString(),
            StringTable.Get(-1748540279),
            this.LocalEndPoint.Port.ToString()
        });
        this.RemoteAddressLabel.Text = string.Concat(new object[]
        {
            this.RemoteEndPoint.Address.ToString(),
            StringTable.Get(-1748540279),
            this.Flow.FiveTuple.Protocol.ToString(),
            StringTable.Get(-1748540279),
            this.RemoteEndPoint.Port.ToString()
        });
        this.StartTimeLabel.Text = NetworkExtensions.ToDualTimeString(((IFlow)this.Flow).GetStartTime());
        this.EndTimeLabel.Text = NetworkExtensions.ToDualTimeString(this.Flow.GetEndTime());
        this.DurationLabel.Text = this.Flow.Duration.ToString();
        this.TotalBytesLabel.Text = this.Flow.GetTotalBytes().ToString();
        Tuple<string, double> tuple = this.Flow.GetFrameSink().GetBestMatch();
        // The label stays empty when the frame sink has no match or the match has no name.
        if (tuple != null && tuple.Item1 != null) {
            this.IdentificationLabel.Text = tuple.Item1 + StringTable.Get(-1748555860) + GeneralUtils.GetPercentageRemaining(tuple.Item2, 9.9).ToString(StringTable.Get(-1748540002)) + StringTable.Get(-1748537584);
        }
        else {
            this.IdentificationLabel.Text = string.Empty;
        }
        // Export is offered only for TCP, and each direction's button is enabled and coloured only
        // when that side sent application-layer bytes; otherwise the button stays visible but
        // disabled.
        if (this.Flow.FiveTuple.Protocol == IPv4Packet.RFC1700Protocols.TCP) {
            this.ClientExportButton.Visible = true;
            this.ServerExportButton.Visible = true;
            if (this.Flow.ApplicationLayerDataBytesClient > 0L) {
                this.ClientExportButton.Enabled = true;
                this.ClientExportButton.BackColor = FlowTranscriptForm.Palette.ClientColor;
                ToolTip toolTip = new ToolTip();
                toolTip.SetToolTip(this.ClientExportButton, StringTable.Get(-1748555848));
            }
            if (this.Flow.ApplicationLayerDataBytesServer > 0L) {
                this.ServerExportButton.Enabled = true;
                this.ServerExportButton.BackColor = FlowTranscriptForm.Palette.ServerColor;
                ToolTip toolTip = new ToolTip();
                toolTip.SetToolTip(this.ServerExportButton, StringTable.Get(-1748555995));
            }
        }
        // Runs only after Flow, the endpoints and the encoding are all set, because rendering
        // reads all of them.
        this.RenderTranscript();
        this.TranscriptBox.Focus();
        this.TranscriptBox.Select();
        // Building the capture file is deferred until the picture box has a handle, because the
        // task's result is marshalled back through BeginInvoke on that control.
        this.DragImage.HandleCreated += this.OnDragImageHandleCreated;
    }
    /// <summary>
    /// A lazy iterator: nothing is read until the caller enumerates it, and it yields nothing when
    /// Flow is null. A null fiveTuple filters on the flow's own tuple.
    /// </summary>
    private IEnumerable<PacketRecord> GetPackets(FiveTuple fiveTuple)
    {
        if (Flow != null)
        {
            List<PacketPipeline> pipelines = new List<PacketPipeline>();
            FilterSet<FiveTuple> filter = new FilterSet<FiveTuple>(true);
            if (fiveTuple == null)
                filter.Add(Flow.FiveTuple);
            else
                filter.Add(fiveTuple);
            foreach (CaptureFile file in Flow.GetFileRanges().Keys)
            {
                SortedList<long, long> ranges = new SortedList<long, long>();
                // Each capture file gets a single range, from the offset of its earliest record
                // for this flow to the offset of its latest record.
                ranges.Add(Flow.GetFileRanges()[file].GetEarliest().GetOffset(), Flow.GetFileRanges()[file].GetLatest().GetOffset());
                pipelines.Add(new PacketPipeline(file, filter, ranges, false, false));
            }
            // The per-file pipelines are merged into one ordered sequence, so records from several
            // files come out interleaved rather than file by file.
            foreach (PacketRecord packet in GeneralUtils.GetOrderedRecords(pipelines, 1024, null))
                yield return packet;
        }
    }
    /// <summary>
    /// Clears the box and appends one coloured block per record, until the limit is reached. The
    /// selected encoding decides whether records with no payload are skipped and how the bytes are
    /// laid out.
    /// </summary>
    private void RenderTranscript()
    {
        if (this.Flow != null)
        {
            FlowTranscriptForm.TranscriptEncoding transcriptEncoding = (FlowTranscriptForm.TranscriptEncoding)this.EncodingBox.SelectedItem;
            this.TranscriptBox.Clear();
            int shown = 0;
            // The limit counts rendered blocks, not packets read. Because shown is incremented
            // before the check, a limit of 0 still shows one block.
            int limit = (int)this.LimitBox.Value;
            foreach (PacketRecord record in this.GetPackets(null))
            {
                // Empty records are skipped unless the Extra encoding is chosen, which still
                // prints their header rows.
                if (record.ByteCount > 0 || transcriptEncoding == FlowTranscriptForm.TranscriptEncoding.Time_Hex_ASCII_Extra)
                {
                    StringBuilder stringBuilder = new StringBuilder();
                    // Clips the payload to the bytes actually captured. For example, with payload
                    // offset 54, ByteCount 1460 and a captured array of 1000 bytes, overflow is
                    // 514 and payloadLength is 946, which is exactly the 1000 − 54 bytes present.
                    int overflow = record.GetPayloadOffset() + record.ByteCount - record.GetCaptureRecord().GetPayload().Length;
                    if (overflow < 0)
                    {
                        overflow = 0;
                    }
                    int payloadLength = record.ByteCount - overflow;
                    if (payloadLength > 0 || transcriptEncoding == FlowTranscriptForm.TranscriptEncoding.Time_Hex_ASCII_Extra)
                    {
                        if (transcriptEncoding == FlowTranscriptForm.TranscriptEncoding.Ascii)
                        {
                            stringBuilder.Append(StringManglerUtil.GetAsciiString(record.GetCaptureRecord().GetPayload(), record.GetPayloadOffset(), payloadLength, true));
                        }
                        else if (transcriptEncoding == FlowTranscriptForm.TranscriptEncoding.UTF8)
                        {
                            stringBuilder.Append(Encoding.UTF8.GetString(record.GetCaptureRecord().GetPayload(), record.GetPayloadOffset(), payloadLength));
                        }
                        else if (transcriptEncoding == FlowTranscriptForm.TranscriptEncoding.Hex)
                        {
                            int lineStart = 0;
                            int bytesPerLine = 32;
                            // 32 × 2 + 32 − 1 = 95 characters, which allows two characters per
                            // byte and a separator between bytes. A line break replaces the
                            // separator once the text since lineStart reaches that width.
                            int lineWidth = bytesPerLine * 2 + bytesPerLine - 1;
                            for (int i = record.GetPayloadOffset(); i < record.GetPayloadOffset() + payloadLength; i++)
                            {
                                stringBuilder.Append(record.GetCaptureRecord().GetPayload()[i].ToString(StringTable.Get(-1748557442)));
                                if (stringBuilder.Length - lineStart >= lineWidth)
                                {
                                    stringBuilder.Append(Environment.NewLine);
                                    lineStart = stringBuilder.Length;
                                }
                                else
                                {
                                    stringBuilder.Append(' ');
                                }
                            }
                        }
                        else if (transcriptEncoding == FlowTranscriptForm.TranscriptEncoding.Time_Hex_ASCII || transcriptEncoding == FlowTranscriptForm.TranscriptEncoding.Time_Hex_ASCII_Extra)
                        {
                            int bytesPerRow = 16;
                            DateTime datePacketArrival = record.GetTimestamp();
                            string timeString = datePacketArrival.ToUniversalTime().ToString(StringTable.Get(-1748555954));
                            // The row loop runs while bytes remain or while the row index is below
                            // minRows. This lets a short or empty payload still get its labelled
                            // rows: six rows for TCP in Extra mode, three otherwise.
                            int minRows = 1;
                            if (transcriptEncoding == FlowTranscriptForm.TranscriptEncoding.Time_Hex_ASCII_Extra && this.Flow.FiveTuple.Protocol == IPv4Packet.RFC1700Protocols.TCP)
                            {
                                minRows = 6;
                            }
                            else if (transcriptEncoding == FlowTranscriptForm.TranscriptEncoding.Time_Hex_ASCII_Extra)
                            {
                                minRows = 3;
                            }
                            // Each pass covers 16 bytes, and the row index is the distance from
                            // the payload offset divided by 16. For example, a 20-byte TCP payload
                            // in Extra mode gives rows 0 and 1 with bytes, then rows 2 to 5 with
                            // labels only.
                            for (int j = record.GetPayloadOffset(); j < record.GetPayloadOffset() + payloadLength || (j - record.GetPayloadOffset()) / bytesPerRow < minRows; j += bytesPerRow)
                            {
                                string value;
                                // The first row carries the UTC arrival time, and later rows carry
                                // an Extra label or nothing.
                                if (j == record.GetPayloadOffset())
                                {
                                    value = timeString;
                                }
                                else
                                {
                                    value = string.Empty;
                                    if (transcriptEncoding == FlowTranscriptForm.TranscriptEncoding.Time_Hex_ASCII_Extra)
                                    {
                                        TcpPacket tcpPacket = null;
                                        if (this.Flow.FiveTuple.Protocol == IPv4Packet.RFC1700Protocols.TCP)
                                        {
                                            tcpPacket = record.GetFrame().PacketList.OfType<TcpPacket>().FirstOrDefault<TcpPacket>();
                                        }
                                        // Row 1 names the direction by comparing the record's
                                        // source with the flow's initiating endpoint.
                                        if ((j - record.GetPayloadOffset()) / bytesPerRow == 1)
                                        {
                                            if (record.GetSourceEndPoint().Equals(this.Flow.InitiatingEndPoint))
                                            {
                                                value = StringTable.Get(-1748555946);
                                            }
                                            else
                                            {
                                                value = StringTable.Get(-1748556105);
                                            }
                                        }
                                        if ((j - record.GetPayloadOffset()) / bytesPerRow == 2)
                                        {
                                            value = StringTable.Get(-1748556140) + record.GetIpPacket().HopLimit.ToString();
                                        }
                                        else if (this.Flow.FiveTuple.Protocol == IPv4Packet.RFC1700Protocols.TCP && (j - record.GetPayloadOffset()) / bytesPerRow == 3)
                                        {
                                            value = StringTable.Get(-1748556061);
                                            // Without a parsed TCP packet the flags fall back to
                                            // the raw flag value, when a transport layer is there.
                                            if (tcpPacket == null)
                                            {
                                                value += StringTable.Get(-1748556034) + record.GetTransportPacket()?.FlagsRaw.ToString(StringTable.Get(-1748557442));
                                            }
                                            else
                                            {
                                                value += tcpPacket.FlagBits;
                                            }
                                        }
                                        // The sequence and acknowledgment rows appear only when a
                                        // TCP packet could be parsed from the frame; otherwise
                                        // those rows stay blank.
                                        if (this.Flow.FiveTuple.Protocol == IPv4Packet.RFC1700Protocols.TCP && (j - record.GetPayloadOffset()) / bytesPerRow == 4 && tcpPacket != null)
                                        {
                                            value = StringTable.Get(-1748556089) + tcpPacket.SequenceNumber;
                                        }
                                        if (this.Flow.FiveTuple.Protocol == IPv4Packet.RFC1700Protocols.TCP && (j - record.GetPayloadOffset()) / bytesPerRow == 5 && tcpPacket != null)
                                        {
                                            value = StringTable.Get(-1748556078) + tcpPacket.AcknowledgmentNumber;
                                        }
                                    }
                                }
                                if (j < record.GetPayloadOffset() + payloadLength)
                                {
                                    // The label column is padded to the time text's width plus
                                    // two, so hex columns line up whether or not a row carries a
                                    // label.
                                    StringBuilder rowBuilder = new StringBuilder(value.PadRight(timeString.Length + 2, ' '));
                                    // The byte count is the smallest of 16, the bytes left in the
                                    // captured array, and the bytes left in this record's payload.
                                    int rowLength = Math.Min(Math.Min(bytesPerRow, record.GetCaptureRecord().GetPayload().Length - j), record.GetPayloadOffset() + payloadLength - j);
                                    for (int k = 0; k < rowLength; k++)
                                    {
                                        rowBuilder.Append(record.GetCaptureRecord().GetPayload()[j + k].ToString(StringTable.Get(-1748557442)));
                                        // A space after every odd index groups the bytes in pairs,
                                        // so a full row adds 8 separators.
                                        if (k % 2 == 1)
                                        {
                                            rowBuilder.Append(' ');
                                        }
                                    }
                                    // Pads to 16 × 2 + 8 + time width + 3, which puts the ASCII
                                    // column at the same place on every row, including short final
                                    // rows.
                                    rowBuilder = new StringBuilder(rowBuilder.ToString().PadRight(bytesPerRow * 2 + bytesPerRow / 2 + timeString.Length + 3, ' '));
                                    rowBuilder.Append(StringManglerUtil.GetAsciiString(record.GetCaptureRecord().GetPayload(), j, rowLength, false));
                                    stringBuilder.AppendLine(rowBuilder.ToString());
                                }
                                else
                                {
                                    // Rows past the payload carry only their label.
                                    stringBuilder.AppendLine(value);
                                }
                            }
                            // Removes the trailing line break from the last AppendLine, so the
                            // coloured selection ends at the text and the block separator is added
                            // uncoloured.
                            stringBuilder = new StringBuilder(stringBuilder.ToString().TrimEnd(new char[0]));
                        }
                    }
                    // The old text length marks where this block starts, so only the newly
                    // appended text is selected and coloured.
                    int length = this.TranscriptBox.Text.Length;
                    this.TranscriptBox.AppendText(stringBuilder.ToString());
                    this.TranscriptBox.Select(length, stringBuilder.Length);
                    // Client-sent records get the client colour, and all others get the server
                    // colour, matching the header labels.
                    if (record.GetSourceEndPoint().Equals(this.Flow.InitiatingEndPoint))
                    {
                        this.TranscriptBox.SelectionBackColor = FlowTranscriptForm.Palette.ClientColor;
                    }
                    else
                    {
                        this.TranscriptBox.SelectionBackColor = FlowTranscriptForm.Palette.ServerColor;
                    }
                    this.TranscriptBox.AppendText(Environment.NewLine);
                    if (++shown >= limit)
                    {
                        break;
                    }
                }
            }
            // Moves the caret to the start, so the view opens on the first packet rather than the
            // last appended one.
            this.TranscriptBox.SelectionStart = 0;
            this.TranscriptBox.ScrollToCaret();
        }
    }
    private void OnEncodingSelected(object sender, EventArgs e)
    {
        this.RenderTranscript();
        this.TranscriptBox.Focus();
    }
    private void OnLimitChanged(object sender, EventArgs e)
    {
        this.RenderTranscript();
        this.TranscriptBox.Focus();
    }
    private void OnFormLoad(object sender, EventArgs e)
    {
    }
    private void OnImageMouseDown(object sender, MouseEventArgs e)
    {
        // Only a single click starts a drag, leaving double-clicks to OnImageDoubleClick.
        if (e.Clicks == 1)
        {
            CaptureFile captureFile = null;
            // The sender's own Tag is preferred and DragImage's Tag is the fallback. No drag
            // starts while the capture file is still being built.
            if (sender is PictureBox && (sender as PictureBox).Tag is CaptureFile)
            {
                captureFile = ((sender as PictureBox).Tag as CaptureFile);
            }
            else if (this.DragImage.Tag != null && this.DragImage.Tag is CaptureFile)
            {
                captureFile = (CaptureFile)this.DragImage.Tag;
            }
            if (captureFile != null)
            {
                // Offers the capture file's full path as a file drop, so other applications can
                // receive the file.
                DataObject dataObject = new DataObject(DataFormats.FileDrop, new string[]
                {
                    captureFile.GetFile().FullName
                });
                this.DoDragDrop(dataObject, DragDropEffects.All);
            }
        }
    }
    private void OnImageDoubleClick(object sender, EventArgs e)
    {
        CaptureFile captureFile = null;
        // Finds the CaptureFile tag from the sender, falling back to DragImage's Tag, and hands it
        // to the main form.
        GeneralUtils.FindControlTag<CaptureFile>(sender as Control, out captureFile, this.DragImage.Tag as CaptureFile);
        this.ShellHost.StartProcess(captureFile, null);
    }
    private void OnImageMouseEnter(object sender, EventArgs e)
    {
        // The hover image is shown only once a capture file exists.
        if (this.DragImage.Tag != null)
        {
            this.DragImage.Image = ImageResources.GetCaptureHoverImage();
        }
    }
    /// <summary>
    /// Restores the normal capture image, or the no-capture image while the file is not ready.
    /// </summary>
    private void OnImageMouseLeave(object sender, EventArgs e)
    {
        if (this.DragImage.Tag != null)
        {
            this.DragImage.Image = ImageResources.GetCaptureImage();
            return;
        }
        this.DragImage.Image = ImageResources.GetNoCaptureImage();
    }
    private void OnLimitClick(object sender, EventArgs e)
    {
        // Selects all the text on click, so typing replaces the current limit.
        this.LimitBox.Select(0, this.LimitBox.Text.Length);
    }
    private void OnFontSizeChanged(object sender, EventArgs e)
    {
        // Rebuilds the font from the box's value, which ranges from 3 to 18 points.
        this.TranscriptBox.Font = new Font(FontFamily.GenericMonospace, (float)this.FontSizeBox.Value);
        this.TranscriptBox.Focus();
    }
    /// <summary>
    /// Writes the flow's packets to a capture file off the UI thread; the drag image then offers
    /// that file for dragging and opening.
    /// </summary>
    private void OnDragImageHandleCreated(object sender, EventArgs e)
    {
        System.Threading.Tasks.Task.Run(() => {
            // Runs off the UI thread; the flow is passed as a one-element array.
            CaptureFile captureFile = CaptureFile.OpenFromFlows(new IFlowListener[] { this.Flow }, null, null);
            // The Tag and Image must be set on the control's own thread, so the result is posted
            // back through BeginInvoke.
            this.DragImage.BeginInvoke(new Action(() => {
                this.DragImage.Tag = captureFile;
                this.DragImage.Image = ImageResources.GetCaptureImage();
            }));
        });
    }
    // Time texts handed to the TCP session, in the form the window shows the flow's times.
    private static string FormatSessionStartTime(DateTime time) => NetworkExtensions.ToDualTimeString(time);
    /// <summary>
    /// Both formatters give the same text; the export passes one or the other depending on whether
    /// the first packet seen has the SYN flag.
    /// </summary>
    private static string FormatSessionTime(DateTime time) => NetworkExtensions.ToDualTimeString(time);
    /// <summary>
    /// Writes the payload that one side of a TCP flow sent to path. The clientToServer flag picks
    /// the initiator's packets when true and the responder's when false. The file is created or
    /// truncated, and the using block closes it even if reading packets throws.
    /// </summary>
    private void WriteFlowToFile(bool clientToServer, string path)
    {
        if (this.Flow.FiveTuple.Protocol != IPv4Packet.RFC1700Protocols.TCP)
        {
            // Any protocol other than TCP is refused before the file is opened.
            throw new Exception(StringTable.Get(-1748556255));
        }
        NetworkHost sourceHost;
        NetworkHost destinationHost;
        if (clientToServer) {
            sourceHost = new NetworkHost(this.LocalEndPoint.Address);
            destinationHost = new NetworkHost(this.RemoteEndPoint.Address);
        }
        else {
            destinationHost = new NetworkHost(this.LocalEndPoint.Address);
            sourceHost = new NetworkHost(this.RemoteEndPoint.Address);
        }
        NetworkTcpSession networkTcpSession = null;
        PortProtocolFinderFactory portProtocolFinderFactory = new PortProtocolFinderFactory();
        NetworkTcpSession.TcpDataStream tcpDataStream = null;
        using (FileStream fileStream = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.Read, 524288, FileOptions.SequentialScan))
        {
            foreach (PacketRecord record in this.GetPackets(null)) {
                // Keeps only packets whose source matches the chosen direction: the initiator when
                // clientToServer is true.
                if (record.GetSourceEndPoint().Equals(this.Flow.InitiatingEndPoint) == clientToServer)
                {
                    TcpPacket tcpPacket = (TcpPacket)record.GetTransportPacket();
                    // The session is created from the first packet of the chosen direction, using
                    // the SYN constructor when that packet opens the connection and the other
                    // constructor otherwise.
                    if (networkTcpSession == null)
                    {
                        if (tcpPacket.FlagBits.Synchronize)
                        {
                            networkTcpSession = new NetworkTcpSession(tcpPacket, sourceHost, destinationHost, portProtocolFinderFactory, FlowTranscriptForm.FormatSessionStartTime);
                        }
                        else
                        {
                            networkTcpSession = new NetworkTcpSession(sourceHost, destinationHost, tcpPacket, portProtocolFinderFactory, FlowTranscriptForm.FormatSessionTime);
                        }
                    }
                    if (tcpPacket.PayloadDataLength > 0)
                    {
                        // The stream is created on the first packet with a payload, at that
                        // packet's sequence number. Its flag is false when the sender is the
                        // session's server host and port, and true otherwise.
                        if (tcpDataStream == null)
                        {
                            if (networkTcpSession.ServerHost.IPAddress.Equals(record.GetSourceEndPoint().Address) && networkTcpSession.ServerTcpPort == record.GetSourceEndPoint().Port)
                            {
                                tcpDataStream = new NetworkTcpSession.TcpDataStream(tcpPacket.SequenceNumber, false, networkTcpSession);
                            }
                            else
                            {
                                tcpDataStream = new NetworkTcpSession.TcpDataStream(tcpPacket.SequenceNumber, true, networkTcpSession);
                            }
                        }
                        // Data is added by sequence number, and whatever the stream then has ready
                        // is written out straight away, so the file grows in stream order while
                        // the packets are read.
                        tcpDataStream.AddTcpData(tcpPacket.SequenceNumber, tcpPacket.GetTcpPacketPayloadData(), tcpPacket.FlagBits);

                        if (tcpDataStream.CountBytesToRead() > 0) {
                            foreach (byte[] segment in tcpDataStream.GetSegments()) {
                                fileStream.Write(segment, 0, segment.Length);
                            }
                        }
                    }
                }
            }
        }
    }
    private void OnClientExportClick(object sender, EventArgs e)
    {
        // The client button exports initiator-to-responder data; the server button calls the same
        // method with false for the other direction.
        if (this.ExportDialog.ShowDialog() == DialogResult.OK)
        {
            this.WriteFlowToFile(true, this.ExportDialog.FileName);
        }
    }
    private void OnServerExportClick(object sender, EventArgs e)
    {
        if (this.ExportDialog.ShowDialog() == DialogResult.OK)
        {
            this.WriteFlowToFile(false, this.ExportDialog.FileName);
        }
    }
    /// <summary>
    /// Releases the component container when it is set, then lets the base Form dispose the
    /// controls.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && this.Components != null)
        {
            this.Components.Dispose();
        }
        base.Dispose(disposing);
    }
    /// <summary>
    /// Builds the header and transcript controls. LimitBox runs from 0 to int.MaxValue with 100 as
    /// its start, and FontSizeBox from 3 to 18 with 8. Export buttons start hidden and disabled
    /// until the constructor decides. TranscriptBox is added before HeaderPanel, so the top-docked
    /// panel is laid out first and the fill-docked box takes the space left below it.
    /// </summary>
    private void InitializeComponent()
    {
        ComponentResourceManager componentResourceManager = new ComponentResourceManager(typeof(FlowTranscriptForm));
        this.ClientCaption = new Label();
        this.ServerCaption = new Label();
        this.StartTimeCaption = new Label();
        this.TotalBytesCaption = new Label();
        this.DurationCaption = new Label();
        this.LocalAddressLabel = new Label();
        this.RemoteAddressLabel = new Label();
        this.StartTimeLabel = new Label();
        this.DurationLabel = new Label();
        this.TotalBytesLabel = new Label();
        this.EncodingBox = new ComboBox();
        this.EncodingCaption = new Label();
        this.LimitBox = new NumericUpDown();
        this.LimitCaption = new Label();
        this.IdentificationCaption = new Label();
        this.IdentificationLabel = new Label();
        this.DragImage = new PictureBox();
        this.EndTimeCaption = new Label();
        this.EndTimeLabel = new Label();
        this.FontSizeBox = new NumericUpDown();
        this.FontSizeCaption = new Label();
        this.TranscriptBox = new RichTextBox();
        this.HeaderPanel = new Panel();
        this.ClientExportButton = new Button();
        this.ServerExportButton = new Button();
        this.ExportDialog = new SaveFileDialog();
        ((ISupportInitialize)this.LimitBox).BeginInit();
        ((ISupportInitialize)this.DragImage).BeginInit();
        ((ISupportInitialize)this.FontSizeBox).BeginInit();
        this.HeaderPanel.SuspendLayout();
        base.SuspendLayout();
        this.ClientCaption.AutoSize = true;
        this.ClientCaption.Location = new Point(3, 5);
        this.ClientCaption.Name = StringTable.Get(-1748547068);
        this.ClientCaption.Size = new Size(39, 13);
        this.ClientCaption.TabIndex = 1;
        this.ClientCaption.Text = StringTable.Get(-1748556268);
        this.ServerCaption.AutoSize = true;
        this.ServerCaption.Location = new Point(3, 18);
        this.ServerCaption.Name = StringTable.Get(-1748548965);
        this.ServerCaption.Size = new Size(44, 13);
        this.ServerCaption.TabIndex = 2;
        this.ServerCaption.Text = StringTable.Get(-1748556185);
        this.StartTimeCaption.AutoSize = true;
        this.StartTimeCaption.Location = new Point(3, 31);
        this.StartTimeCaption.Name = StringTable.Get(-1748556170);
        this.StartTimeCaption.Size = new Size(61, 13);
        this.StartTimeCaption.TabIndex = 3;
        this.StartTimeCaption.Text = StringTable.Get(-1748556165);
        this.TotalBytesCaption.AutoSize = true;
        this.TotalBytesCaption.Location = new Point(3, 70);
        this.TotalBytesCaption.Name = StringTable.Get(-1748556202);
        this.TotalBytesCaption.Size = new Size(47, 13);
        this.TotalBytesCaption.TabIndex = 4;
        this.TotalBytesCaption.Text = StringTable.Get(-1748556197);
        this.DurationCaption.AutoSize = true;
        this.DurationCaption.Location = new Point(3, 57);
        this.DurationCaption.Name = StringTable.Get(-1748551254);
        this.DurationCaption.Size = new Size(53, 13);
        this.DurationCaption.TabIndex = 5;
        this.DurationCaption.Text = StringTable.Get(-1748551233);
        this.LocalAddressLabel.AutoSize = true;
        this.LocalAddressLabel.Location = new Point(70, 4);
        this.LocalAddressLabel.Name = StringTable.Get(-1748551284);
        this.LocalAddressLabel.Size = new Size(35, 13);
        this.LocalAddressLabel.TabIndex = 6;
        this.LocalAddressLabel.Text = StringTable.Get(-1748551270);
        this.RemoteAddressLabel.AutoSize = true;
        this.RemoteAddressLabel.Location = new Point(70, 17);
        this.RemoteAddressLabel.Name = StringTable.Get(-1748551185);
        this.RemoteAddressLabel.Size = new Size(35, 13);
        this.RemoteAddressLabel.TabIndex = 7;
        this.RemoteAddressLabel.Text = StringTable.Get(-1748551270);
        this.StartTimeLabel.AutoSize = true;
        this.StartTimeLabel.Location = new Point(70, 30);
        this.StartTimeLabel.Name = StringTable.Get(-1748551171);
        this.StartTimeLabel.Size = new Size(35, 13);
        this.StartTimeLabel.TabIndex = 8;
        this.StartTimeLabel.Text = StringTable.Get(-1748551270);
        this.DurationLabel.AutoSize = true;
        this.DurationLabel.Location = new Point(70, 56);
        this.DurationLabel.Name = StringTable.Get(-1748551222);
        this.DurationLabel.Size = new Size(35, 13);
        this.DurationLabel.TabIndex = 9;
        this.DurationLabel.Text = StringTable.Get(-1748551270);
        this.TotalBytesLabel.AutoSize = true;
        this.TotalBytesLabel.Location = new Point(70, 69);
        this.TotalBytesLabel.Name = StringTable.Get(-1748551386);
        this.TotalBytesLabel.Size = new Size(35, 13);
        this.TotalBytesLabel.TabIndex = 10;
        this.TotalBytesLabel.Text = StringTable.Get(-1748551270);
        this.EncodingBox.DropDownStyle = ComboBoxStyle.DropDownList;
        this.EncodingBox.FormattingEnabled = true;
        this.EncodingBox.Location = new Point(252, 99);
        this.EncodingBox.Name = StringTable.Get(-1748551372);
        this.EncodingBox.Size = new Size(137, 21);
        this.EncodingBox.TabIndex = 11;
        this.EncodingBox.SelectedIndexChanged += this.OnEncodingSelected;
        this.EncodingCaption.AutoSize = true;
        this.EncodingCaption.Location = new Point(194, 102);
        this.EncodingCaption.Name = StringTable.Get(-1748551270);
        this.EncodingCaption.Size = new Size(52, 13);
        this.EncodingCaption.TabIndex = 12;
        this.EncodingCaption.Text = StringTable.Get(-1748551409);
        this.LimitBox.Location = new Point(87, 100);
        this.LimitBox.Maximum = new decimal(new int[]   {
            2147483647,
            0,
            0,
            0
        });
        this.LimitBox.Name = StringTable.Get(-1748551394);
        this.LimitBox.Size = new Size(95, 20);
        this.LimitBox.TabIndex = 13;
        this.LimitBox.Value = new decimal(new int[] {
            100,
            0,
            0,
            0
        });
        this.LimitBox.ValueChanged += this.OnLimitChanged;
        this.LimitBox.Click += this.OnLimitClick;
        this.LimitCaption.AutoSize = true;
        this.LimitCaption.Location = new Point(3, 102);
        this.LimitCaption.Name = StringTable.Get(-1748551309);
        this.LimitCaption.Size = new Size(78, 13);
        this.LimitCaption.TabIndex = 14;
        this.LimitCaption.Text = StringTable.Get(-1748551356);
        this.IdentificationCaption.AutoSize = true;
        this.IdentificationCaption.Location = new Point(3, 83);
        this.IdentificationCaption.Name = StringTable.Get(-1748551343);
        this.IdentificationCaption.Size = new Size(52, 13);
        this.IdentificationCaption.TabIndex = 15;
        this.IdentificationCaption.Text = StringTable.Get(-1748551518);
        this.IdentificationLabel.AutoSize = true;
        this.IdentificationLabel.Location = new Point(70, 82);
        this.IdentificationLabel.Name = StringTable.Get(-1748551501);
        this.IdentificationLabel.Size = new Size(35, 13);
        this.IdentificationLabel.TabIndex = 16;
        this.IdentificationLabel.Text = StringTable.Get(-1748551537);
        this.DragImage.AccessibleDescription = StringTable.Get(-1748546271);
        this.DragImage.AccessibleRole = AccessibleRole.Grip;
        this.DragImage.Anchor = AnchorStyles.Top | AnchorStyles.Right;
        this.DragImage.Image = ImageResources.GetNoCaptureImage();
        this.DragImage.Location = new Point(910, 12);
        this.DragImage.Name = StringTable.Get(-1748546295);
        this.DragImage.Size = new Size(60, 80);
        this.DragImage.TabIndex = 17;
        this.DragImage.TabStop = false;
        this.DragImage.DoubleClick += this.OnImageDoubleClick;
        this.DragImage.MouseDown += this.OnImageMouseDown;
        this.DragImage.MouseEnter += this.OnImageMouseEnter;
        this.DragImage.MouseLeave += this.OnImageMouseLeave;
        this.EndTimeCaption.AutoSize = true;
        this.EndTimeCaption.Location = new Point(3, 44);
        this.EndTimeCaption.Name = StringTable.Get(-1748551536);
        this.EndTimeCaption.Size = new Size(58, 13);
        this.EndTimeCaption.TabIndex = 20;
        this.EndTimeCaption.Text = StringTable.Get(-1748551454);
        this.EndTimeLabel.AutoSize = true;
        this.EndTimeLabel.Location = new Point(70, 43);
        this.EndTimeLabel.Name = StringTable.Get(-1748551437);
        this.EndTimeLabel.Size = new Size(35, 13);
        this.EndTimeLabel.TabIndex = 21;
        this.EndTimeLabel.Text = StringTable.Get(-1748551270);
        this.FontSizeBox.Location = new Point(452, 100);
        this.FontSizeBox.Maximum = new decimal(new int[] {
            18,
            0,
            0,
            0
        });
        this.FontSizeBox.Minimum = new decimal(new int[] {
            3,
            0,
            0,
            0
        });
        this.FontSizeBox.Name = StringTable.Get(-1748551486);
        this.FontSizeBox.Size = new Size(53, 20);
        this.FontSizeBox.TabIndex = 19;
        this.FontSizeBox.Value = new decimal(new int[] {
            8,
            0,
            0,
            0
        });
        this.FontSizeBox.ValueChanged += this.OnFontSizeChanged;
        this.FontSizeCaption.AutoSize = true;
        this.FontSizeCaption.Location = new Point(395, 102);
        this.FontSizeCaption.Name = StringTable.Get(-1748551537);
        this.FontSizeCaption.Size = new Size(51, 13);
        this.FontSizeCaption.TabIndex = 18;
        this.FontSizeCaption.Text = StringTable.Get(-1748551642);
        this.TranscriptBox.DetectUrls = false;
        this.TranscriptBox.Dock = DockStyle.Fill;
        this.TranscriptBox.Font = new Font(StringTable.Get(-1748551626), 7f);
        this.TranscriptBox.Location = new Point(0, 124);
        this.TranscriptBox.Name = StringTable.Get(-1748551676);
        this.TranscriptBox.ReadOnly = true;
        this.TranscriptBox.Size = new Size(982, 352);
        this.TranscriptBox.TabIndex = 1;
        this.TranscriptBox.Text = string.Empty;
        this.HeaderPanel.Controls.Add(this.ServerExportButton);
        this.HeaderPanel.Controls.Add(this.ClientExportButton);
        this.HeaderPanel.Controls.Add(this.FontSizeBox);
        this.HeaderPanel.Controls.Add(this.EndTimeCaption);
        this.HeaderPanel.Controls.Add(this.FontSizeCaption);
        this.HeaderPanel.Controls.Add(this.ClientCaption);
        this.HeaderPanel.Controls.Add(this.LimitCaption);
        this.HeaderPanel.Controls.Add(this.LimitBox);
        this.HeaderPanel.Controls.Add(this.DragImage);
        this.HeaderPanel.Controls.Add(this.EncodingCaption);
        this.HeaderPanel.Controls.Add(this.EndTimeLabel);
        this.HeaderPanel.Controls.Add(this.EncodingBox);
        this.HeaderPanel.Controls.Add(this.DurationLabel);
        this.HeaderPanel.Controls.Add(this.TotalBytesLabel);
        this.HeaderPanel.Controls.Add(this.StartTimeLabel);
        this.HeaderPanel.Controls.Add(this.ServerCaption);
        this.HeaderPanel.Controls.Add(this.RemoteAddressLabel);
        this.HeaderPanel.Controls.Add(this.LocalAddressLabel);
        this.HeaderPanel.Controls.Add(this.DurationCaption);
        this.HeaderPanel.Controls.Add(this.IdentificationLabel);
        this.HeaderPanel.Controls.Add(this.TotalBytesCaption);
        this.HeaderPanel.Controls.Add(this.StartTimeCaption);
        this.HeaderPanel.Controls.Add(this.IdentificationCaption);
        this.HeaderPanel.Dock = DockStyle.Top;
        this.HeaderPanel.Location = new Point(0, 0);
        this.HeaderPanel.Margin = new Padding(2);
        this.HeaderPanel.Name = StringTable.Get(-1748546823);
        this.HeaderPanel.Size = new Size(982, 124);
        this.HeaderPanel.TabIndex = 19;
        this.ClientExportButton.Anchor = (AnchorStyles.Top | AnchorStyles.Right);
        this.ClientExportButton.Enabled = false;
        this.ClientExportButton.Location = new Point(766, 13);
        this.ClientExportButton.Name = StringTable.Get(-1748551652);
        this.ClientExportButton.Size = new Size(138, 23);
        this.ClientExportButton.TabIndex = 22;
        this.ClientExportButton.Text = StringTable.Get(-1748551559);
        this.ClientExportButton.UseVisualStyleBackColor = true;
        this.ClientExportButton.Visible = false;
        this.ClientExportButton.Click += this.OnClientExportClick;
        this.ServerExportButton.Anchor = (AnchorStyles.Top | AnchorStyles.Right);
        this.ServerExportButton.Enabled = false;
        this.ServerExportButton.Location = new Point(766, 38);
        this.ServerExportButton.Name = StringTable.Get(-1748551592);
        this.ServerExportButton.Size = new Size(138, 23);
        this.ServerExportButton.TabIndex = 23;
        this.ServerExportButton.Text = StringTable.Get(-1748550779);
        this.ServerExportButton.UseVisualStyleBackColor = true;
        this.ServerExportButton.Visible = false;
        this.ServerExportButton.Click += this.OnServerExportClick;
        base.AutoScaleDimensions = new SizeF(6f, 13f);
        base.AutoScaleMode = AutoScaleMode.Font;
        base.ClientSize = new Size(982, 476);
        base.Controls.Add(this.TranscriptBox);
        base.Controls.Add(this.HeaderPanel);
        base.Icon = (Icon)componentResourceManager.GetObject(StringTable.Get(-1748549210));
        base.Name = StringTable.Get(-1748550684);
        this.Text = StringTable.Get(-1748550671);
        base.Load += this.OnFormLoad;
        ((ISupportInitialize)this.LimitBox).EndInit();
        ((ISupportInitialize)this.DragImage).EndInit();
        ((ISupportInitialize)this.FontSizeBox).EndInit();
        this.HeaderPanel.ResumeLayout(false);
        this.HeaderPanel.PerformLayout();
        base.ResumeLayout(false);
    }
    /// <summary>
    /// Holds the two direction colours shared by the address labels, export buttons and transcript
    /// block backgrounds.
    /// </summary>
    internal struct Palette
    {
        /// <summary>
        /// Marks data sent by the initiating endpoint.
        /// </summary>
        internal static readonly Color ClientColor = Color.LightPink;

        /// <summary>
        /// Marks data sent by the other endpoint.
        /// </summary>
        internal static readonly Color ServerColor = Color.LightSkyBlue;
    }
}
