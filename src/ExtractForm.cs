/*
 * Provides a dialog that runs PcapExporter.WritePcap from an input path, an output path and option
 * checkboxes on a BackgroundWorker. A 200 ms UI timer polls the exporter's counters to show
 * frames, elapsed time, speed and progress. The outcome is left in DialogResult: Abort by default
 * or on error, OK or Ignore by the open-after box when the output is larger than 88 bytes, and No
 * otherwise. Each type checkbox enables its own option, and Extract needs at least one type
 * checked.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

public sealed class ExtractForm : Form
{
	private PcapExporter exporter;

	private IContainer components;

	private SaveFileDialog saveFileDialog;

	private Button browseInputButton;

	private TextBox inputPathTextBox;

	private Label inputLabel;

	private GroupBox optionsGroupBox;

	private Label outputLabel;

	private TextBox outputPathTextBox;

	private Button browseOutputButton;

	private Button extractButton;

	private ProgressBar progressBar;

	private StatusStrip statusStrip;

	private ToolStripStatusLabel framesStatusLabel;

	private CheckBox firstTypeOptionCheckBox;

	internal OpenFileDialog openFileDialog;

	private CheckBox extraOptionCheckBox;

	private CheckBox secondTypeCheckBox;

	private CheckBox firstTypeCheckBox;

	private CheckBox openAfterCheckBox;

	private CheckBox secondTypeOptionCheckBox;

	private ToolStripStatusLabel elapsedStatusLabel;

	private ToolStripStatusLabel speedStatusLabel;

	public ExtractForm()
	{
		InitializeComponent();
		// Leaves Abort as the result if the dialog closes before any extraction.
		DialogResult = DialogResult.Abort;
	}

	public string GetOutputPath()
	{
		return outputPathTextBox.Text;
	}

	internal void SetInputPath(string path)
	{
		if (path != null && path.Length > 0)
		{
			FileInfo file = new FileInfo(path);
			if (file.Exists)
			{
				inputPathTextBox.Text = file.FullName;
				if (outputPathTextBox.Text == null || outputPathTextBox.Text.Length == 0)
				{
					// Fills in a default output path in the temp folder only while the output box
					// is empty, so a chosen path survives a new input.
					outputPathTextBox.Text = Path.GetTempPath() + file.Name + StringTable.aun(-1748549165);
				}
			}
		}
	}

	private void BrowseInputButton_Click(object sender, EventArgs e)
	{
		if (openFileDialog.ShowDialog() == DialogResult.OK)
		{
			SetInputPath(openFileDialog.FileName);
		}
	}

	private void ExtractButton_Click(object sender, EventArgs e)
	{
		// Locks the inputs so the worker reads values that cannot change during the run.
		browseInputButton.Enabled = false;
		browseOutputButton.Enabled = false;
		extractButton.Enabled = false;
		optionsGroupBox.Enabled = false;
		BackgroundWorker worker = new BackgroundWorker();
		worker.DoWork += Worker_DoWork;
		worker.RunWorkerCompleted += Worker_RunWorkerCompleted;
		worker.RunWorkerAsync();
		// Stores the start time in the label's Tag; Timer_Tick reads it back.
		elapsedStatusLabel.Tag = DateTime.Now;
		Timer timer = new Timer();
		timer.Tick += Timer_Tick;
		timer.Interval = 200;
		timer.Start();
		// Disposes the timer when the form closes, so it stops ticking.
		FormClosed += delegate
		{
			timer.Dispose();
		};
	}

	private void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
	{
		// A failed extraction (input not readable, output not writable) is told, and the dialog
		// closes with its default result, as when nothing was done.
		if (e.Error != null)
		{
			MessageBox.Show(e.Error.Message);
			DialogResult = DialogResult.Abort;
		}
	}

	private void Worker_DoWork(object sender, DoWorkEventArgs e)
	{
		exporter = new PcapExporter();
		FileInfo output = new FileInfo(exporter.WritePcap(inputPathTextBox.Text, outputPathTextBox.Text, !firstTypeOptionCheckBox.Checked, firstTypeCheckBox.Checked, secondTypeCheckBox.Checked, extraOptionCheckBox.Checked, secondTypeOptionCheckBox.Checked));
		// Treats an output of 88 bytes or less as no result.
		if (output.Exists && output.Length > 88)
		{
			if (openAfterCheckBox.Checked)
			{
				DialogResult = DialogResult.OK;
			}
			else
			{
				DialogResult = DialogResult.Ignore;
			}
		}
		else
		{
			DialogResult = DialogResult.No;
		}
	}

	private void Timer_Tick(object sender, EventArgs e)
	{
		// Returns while exporter is null, because it is created only when the worker starts.
		if (exporter == null)
		{
			return;
		}
		framesStatusLabel.Text = StringTable.aun(-1748549339) + exporter.writtenFrames;
		DateTime started = (DateTime)elapsedStatusLabel.Tag;
		DateTime now = DateTime.Now;
		TimeSpan elapsed = now.Subtract(started);
		elapsedStatusLabel.Text = StringTable.aun(-1748549316) + elapsed.ToString(StringTable.aun(-1748539905));
		if (exporter.byteOffset > 0 && elapsed.TotalSeconds > 3.0)
		{
			// Computes speed in MiB per second. For example, 52,428,800 bytes in 10 s gives 5.0.
			double speed = exporter.byteOffset / elapsed.TotalSeconds / 1024.0 / 1024.0;
			speedStatusLabel.Text = StringTable.aun(-1748549356) + speed.ToString(StringTable.aun(-1748549275)) + StringTable.aun(-1748549267);
		}
		// Only raises the bar, never lowers it.
		if (progressBar.Value >= exporter.progressPercent)
		{
			return;
		}
		// Ignores ObjectDisposedException for ticks that arrive after the bar is disposed.
		try
		{
			if (progressBar.InvokeRequired)
			{
				progressBar.Invoke(new Action(UpdateProgressBar));
			}
			else
			{
				if (progressBar.Style != ProgressBarStyle.Blocks)
				{
					progressBar.Style = ProgressBarStyle.Blocks;
				}
				progressBar.Value = exporter.progressPercent;
			}
		}
		catch (ObjectDisposedException)
		{
		}
	}

	private void BrowseOutputButton_Click(object sender, EventArgs e)
	{
		// Presets the save dialog to the current output folder and file name.
		if (!string.IsNullOrEmpty(outputPathTextBox.Text))
		{
			FileInfo output = new FileInfo(outputPathTextBox.Text);
			saveFileDialog.InitialDirectory = output.DirectoryName;
			saveFileDialog.FileName = output.Name;
		}
		if (saveFileDialog.ShowDialog() == DialogResult.OK)
		{
			outputPathTextBox.Text = saveFileDialog.FileName;
		}
	}

	private void SecondTypeCheckBox_CheckedChanged(object sender, EventArgs e)
	{
		secondTypeOptionCheckBox.Enabled = secondTypeCheckBox.Checked;
		// Enables Extract only while at least one type is checked.
		extractButton.Enabled = firstTypeCheckBox.Checked || secondTypeCheckBox.Checked;
	}

	private void FirstTypeCheckBox_CheckedChanged(object sender, EventArgs e)
	{
		firstTypeOptionCheckBox.Enabled = firstTypeCheckBox.Checked;
		// Enables Extract only while at least one type is checked.
		extractButton.Enabled = firstTypeCheckBox.Checked || secondTypeCheckBox.Checked;
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing && components != null)
		{
			components.Dispose();
		}
		base.Dispose(disposing);
	}

	private void InitializeComponent()
	{
		System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ExtractForm));
		openFileDialog = new System.Windows.Forms.OpenFileDialog();
		saveFileDialog = new System.Windows.Forms.SaveFileDialog();
		browseInputButton = new System.Windows.Forms.Button();
		inputPathTextBox = new System.Windows.Forms.TextBox();
		inputLabel = new System.Windows.Forms.Label();
		optionsGroupBox = new System.Windows.Forms.GroupBox();
		secondTypeOptionCheckBox = new System.Windows.Forms.CheckBox();
		extraOptionCheckBox = new System.Windows.Forms.CheckBox();
		secondTypeCheckBox = new System.Windows.Forms.CheckBox();
		firstTypeCheckBox = new System.Windows.Forms.CheckBox();
		firstTypeOptionCheckBox = new System.Windows.Forms.CheckBox();
		outputLabel = new System.Windows.Forms.Label();
		outputPathTextBox = new System.Windows.Forms.TextBox();
		browseOutputButton = new System.Windows.Forms.Button();
		extractButton = new System.Windows.Forms.Button();
		progressBar = new System.Windows.Forms.ProgressBar();
		statusStrip = new System.Windows.Forms.StatusStrip();
		framesStatusLabel = new System.Windows.Forms.ToolStripStatusLabel();
		elapsedStatusLabel = new System.Windows.Forms.ToolStripStatusLabel();
		speedStatusLabel = new System.Windows.Forms.ToolStripStatusLabel();
		openAfterCheckBox = new System.Windows.Forms.CheckBox();
		optionsGroupBox.SuspendLayout();
		statusStrip.SuspendLayout();
		SuspendLayout();
		openFileDialog.FileName = StringTable.aun(-1748549263);
		openFileDialog.Filter = StringTable.aun(-1748549312);
		saveFileDialog.DefaultExt = StringTable.aun(-1748549411);
		saveFileDialog.FileName = StringTable.aun(-1748549586);
		saveFileDialog.Filter = StringTable.aun(-1748549574);
		browseInputButton.Anchor = (AnchorStyles.Top | AnchorStyles.Right);
		browseInputButton.Location = new System.Drawing.Point(386, 7);
		browseInputButton.Name = StringTable.aun(-1748549602);
		browseInputButton.Size = new System.Drawing.Size(26, 23);
		browseInputButton.TabIndex = 1;
		browseInputButton.Text = StringTable.aun(-1748549518);
		browseInputButton.UseVisualStyleBackColor = true;
		browseInputButton.Click += BrowseInputButton_Click;
		inputPathTextBox.Anchor = (AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);
		inputPathTextBox.Location = new System.Drawing.Point(68, 9);
		inputPathTextBox.Name = StringTable.aun(-1748549512);
		inputPathTextBox.ReadOnly = true;
		inputPathTextBox.Size = new System.Drawing.Size(312, 20);
		inputPathTextBox.TabIndex = 1;
		inputLabel.AutoSize = true;
		inputLabel.Location = new System.Drawing.Point(12, 12);
		inputLabel.Name = StringTable.aun(-1748547068);
		inputLabel.Size = new System.Drawing.Size(50, 13);
		inputLabel.TabIndex = 2;
		inputLabel.Text = StringTable.aun(-1748549537);
		optionsGroupBox.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
		optionsGroupBox.Controls.Add(secondTypeOptionCheckBox);
		optionsGroupBox.Controls.Add(extraOptionCheckBox);
		optionsGroupBox.Controls.Add(secondTypeCheckBox);
		optionsGroupBox.Controls.Add(firstTypeCheckBox);
		optionsGroupBox.Controls.Add(firstTypeOptionCheckBox);
		optionsGroupBox.Location = new System.Drawing.Point(12, 39);
		optionsGroupBox.Name = StringTable.aun(-1748548691);
		optionsGroupBox.Size = new System.Drawing.Size(400, 139);
		optionsGroupBox.TabIndex = 3;
		optionsGroupBox.TabStop = false;
		optionsGroupBox.Text = StringTable.aun(-1748548722);
		secondTypeOptionCheckBox.AutoSize = true;
		secondTypeOptionCheckBox.Checked = true;
		secondTypeOptionCheckBox.CheckState = CheckState.Checked;
		secondTypeOptionCheckBox.Location = new System.Drawing.Point(6, 90);
		secondTypeOptionCheckBox.Name = StringTable.aun(-1748548712);
		secondTypeOptionCheckBox.Size = new System.Drawing.Size(199, 17);
		secondTypeOptionCheckBox.TabIndex = 6;
		secondTypeOptionCheckBox.Text = StringTable.aun(-1748548667);
		secondTypeOptionCheckBox.UseVisualStyleBackColor = true;
		extraOptionCheckBox.AutoSize = true;
		extraOptionCheckBox.Checked = true;
		extraOptionCheckBox.CheckState = CheckState.Checked;
		extraOptionCheckBox.Location = new System.Drawing.Point(6, 113);
		extraOptionCheckBox.Name = StringTable.aun(-1748548821);
		extraOptionCheckBox.Size = new System.Drawing.Size(151, 17);
		extraOptionCheckBox.TabIndex = 5;
		extraOptionCheckBox.Text = StringTable.aun(-1748548850);
		extraOptionCheckBox.UseVisualStyleBackColor = true;
		secondTypeCheckBox.AutoSize = true;
		secondTypeCheckBox.Checked = true;
		secondTypeCheckBox.CheckState = CheckState.Checked;
		secondTypeCheckBox.Location = new System.Drawing.Point(6, 44);
		secondTypeCheckBox.Name = StringTable.aun(-1748548767);
		secondTypeCheckBox.Size = new System.Drawing.Size(48, 17);
		secondTypeCheckBox.TabIndex = 3;
		secondTypeCheckBox.Text = StringTable.aun(-1748548740);
		secondTypeCheckBox.UseVisualStyleBackColor = true;
		secondTypeCheckBox.CheckedChanged += SecondTypeCheckBox_CheckedChanged;
		firstTypeCheckBox.AutoSize = true;
		firstTypeCheckBox.Checked = true;
		firstTypeCheckBox.CheckState = CheckState.Checked;
		firstTypeCheckBox.Location = new System.Drawing.Point(6, 19);
		firstTypeCheckBox.Name = StringTable.aun(-1748548797);
		firstTypeCheckBox.Size = new System.Drawing.Size(48, 17);
		firstTypeCheckBox.TabIndex = 2;
		firstTypeCheckBox.Text = StringTable.aun(-1748548770);
		firstTypeCheckBox.UseVisualStyleBackColor = true;
		firstTypeCheckBox.CheckedChanged += FirstTypeCheckBox_CheckedChanged;
		firstTypeOptionCheckBox.AutoSize = true;
		firstTypeOptionCheckBox.Checked = true;
		firstTypeOptionCheckBox.CheckState = CheckState.Checked;
		firstTypeOptionCheckBox.Location = new System.Drawing.Point(6, 67);
		firstTypeOptionCheckBox.Name = StringTable.aun(-1748548955);
		firstTypeOptionCheckBox.Size = new System.Drawing.Size(170, 17);
		firstTypeOptionCheckBox.TabIndex = 4;
		firstTypeOptionCheckBox.Text = StringTable.aun(-1748548932);
		firstTypeOptionCheckBox.UseVisualStyleBackColor = true;
		outputLabel.Anchor = (AnchorStyles.Bottom | AnchorStyles.Left);
		outputLabel.AutoSize = true;
		outputLabel.Location = new System.Drawing.Point(12, 187);
		outputLabel.Name = StringTable.aun(-1748548965);
		outputLabel.Size = new System.Drawing.Size(58, 13);
		outputLabel.TabIndex = 4;
		outputLabel.Text = StringTable.aun(-1748548884);
		outputPathTextBox.Anchor = (AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
		outputPathTextBox.Location = new System.Drawing.Point(76, 184);
		outputPathTextBox.Name = StringTable.aun(-1748548869);
		outputPathTextBox.ReadOnly = true;
		outputPathTextBox.Size = new System.Drawing.Size(304, 20);
		outputPathTextBox.TabIndex = 5;
		browseOutputButton.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right);
		browseOutputButton.Location = new System.Drawing.Point(386, 182);
		browseOutputButton.Name = StringTable.aun(-1748548897);
		browseOutputButton.Size = new System.Drawing.Size(26, 23);
		browseOutputButton.TabIndex = 6;
		browseOutputButton.Text = StringTable.aun(-1748549518);
		browseOutputButton.UseVisualStyleBackColor = true;
		browseOutputButton.Click += BrowseOutputButton_Click;
		extractButton.Anchor = (AnchorStyles.Bottom | AnchorStyles.Left);
		extractButton.Location = new System.Drawing.Point(12, 233);
		extractButton.Name = StringTable.aun(-1748549072);
		extractButton.Size = new System.Drawing.Size(75, 23);
		extractButton.TabIndex = 0;
		extractButton.Text = StringTable.aun(-1748549109);
		extractButton.UseVisualStyleBackColor = true;
		extractButton.Click += ExtractButton_Click;
		progressBar.Anchor = (AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
		progressBar.Location = new System.Drawing.Point(93, 233);
		progressBar.Name = StringTable.aun(-1748549089);
		progressBar.Size = new System.Drawing.Size(319, 23);
		progressBar.TabIndex = 8;
		statusStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[3] { framesStatusLabel, elapsedStatusLabel, speedStatusLabel });
		statusStrip.Location = new System.Drawing.Point(0, 259);
		statusStrip.Name = StringTable.aun(-1748549014);
		statusStrip.Size = new System.Drawing.Size(424, 22);
		statusStrip.TabIndex = 9;
		statusStrip.Text = StringTable.aun(-1748549014);
		framesStatusLabel.Name = StringTable.aun(-1748548999);
		framesStatusLabel.Size = new System.Drawing.Size(99, 17);
		framesStatusLabel.Text = StringTable.aun(-1748549030);
		elapsedStatusLabel.Name = StringTable.aun(-1748548174);
		elapsedStatusLabel.RightToLeft = RightToLeft.No;
		elapsedStatusLabel.Size = new System.Drawing.Size(16, 17);
		elapsedStatusLabel.Text = StringTable.aun(-1748548201);
		speedStatusLabel.Name = StringTable.aun(-1748548195);
		speedStatusLabel.Size = new System.Drawing.Size(16, 17);
		speedStatusLabel.Text = StringTable.aun(-1748548201);
		openAfterCheckBox.Anchor = (AnchorStyles.Bottom | AnchorStyles.Left);
		openAfterCheckBox.AutoSize = true;
		openAfterCheckBox.Checked = true;
		openAfterCheckBox.CheckState = CheckState.Checked;
		openAfterCheckBox.Location = new System.Drawing.Point(19, 210);
		openAfterCheckBox.Name = StringTable.aun(-1748548108);
		openAfterCheckBox.Size = new System.Drawing.Size(161, 17);
		openAfterCheckBox.TabIndex = 10;
		openAfterCheckBox.Text = StringTable.aun(-1748548142);
		openAfterCheckBox.UseVisualStyleBackColor = true;
		base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
		base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		base.ClientSize = new System.Drawing.Size(424, 281);
		base.Controls.Add(openAfterCheckBox);
		base.Controls.Add(statusStrip);
		base.Controls.Add(progressBar);
		base.Controls.Add(extractButton);
		base.Controls.Add(browseOutputButton);
		base.Controls.Add(outputPathTextBox);
		base.Controls.Add(outputLabel);
		base.Controls.Add(optionsGroupBox);
		base.Controls.Add(inputLabel);
		base.Controls.Add(inputPathTextBox);
		base.Controls.Add(browseInputButton);
		base.Icon = (System.Drawing.Icon)resources.GetObject(StringTable.aun(-1748549210));
		base.MaximizeBox = false;
		base.MaximumSize = new System.Drawing.Size(2000, 404);
		base.MinimizeBox = false;
		base.MinimumSize = new System.Drawing.Size(200, 317);
		base.Name = StringTable.aun(-1748548301);
		base.ShowIcon = false;
		base.Text = StringTable.aun(-1748548349);
		optionsGroupBox.ResumeLayout(false);
		optionsGroupBox.PerformLayout();
		statusStrip.ResumeLayout(false);
		statusStrip.PerformLayout();
		ResumeLayout(false);
		PerformLayout();
	}

	private void UpdateProgressBar()
	{
		// Does the same as Timer_Tick's direct branch; this is the target used through Invoke.
		if (progressBar.Style != ProgressBarStyle.Blocks)
		{
			progressBar.Style = ProgressBarStyle.Blocks;
		}
		progressBar.Value = exporter.progressPercent;
	}
}
