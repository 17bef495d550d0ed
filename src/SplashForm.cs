using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using System;
public sealed class SplashForm : Form
{
   private System.Windows.Forms.Timer closeTimer;
   private IContainer components;
   private TextBox activationKeyTextBox;

   /// <summary>
   /// The activation key replaces the designer placeholder, and the form closes itself 5000 ms
   /// after construction.
   /// </summary>
   public SplashForm()
   {
      this.InitializeComponent();
      this.activationKeyTextBox.Text = LicenseInfo.GetInstance().GetActivationKey();
      this.closeTimer = new System.Windows.Forms.Timer();
      this.closeTimer.Tick += new EventHandler(this.CloseTimer_Tick);
      this.closeTimer.Interval = 5000;
      this.closeTimer.Start();
   }

   private void CloseTimer_Tick(object sender, EventArgs e)
   {
      // Stopped first so no further tick fires while the form closes.
      this.closeTimer.Stop();
      this.Invoke(new MethodInvoker(this.Close));
   }

   protected override void Dispose(bool disposing)
   {
      if (disposing && this.components != null)
         this.components.Dispose();
      // A form closed before the interval ends gets no late tick.
      if (disposing)
         this.closeTimer.Dispose();
      base.Dispose(disposing);
   }

   /// <summary>
   /// White is both back colour and transparency key, so white areas show through; the grey text
   /// box stays visible.
   /// </summary>
   private void InitializeComponent()
   {
      this.activationKeyTextBox = new TextBox();
      this.SuspendLayout();
      this.activationKeyTextBox.BackColor = Color.FromArgb(238, 238, 238);
      this.activationKeyTextBox.BorderStyle = BorderStyle.None;
      this.activationKeyTextBox.Enabled = false;
      this.activationKeyTextBox.Location = new Point(385, 24);
      this.activationKeyTextBox.Multiline = true;
      this.activationKeyTextBox.Name = StringTable.aun(-1748549219);
      this.activationKeyTextBox.ReadOnly = true;
      this.activationKeyTextBox.ShortcutsEnabled = false;
      this.activationKeyTextBox.Size = new Size(233, 160);
      this.activationKeyTextBox.TabIndex = 0;
      this.activationKeyTextBox.Text = StringTable.aun(-1748549134);
      this.AutoScaleDimensions = new SizeF(6f, 13f);
      this.AutoScaleMode = AutoScaleMode.Font;
      this.BackColor = Color.White;
      this.BackgroundImage = ImageResources.GetSplashBackground();
      this.BackgroundImageLayout = ImageLayout.Zoom;
      this.ClientSize = new Size(620, 390);
      this.Controls.Add(this.activationKeyTextBox);
      this.DoubleBuffered = true;
      this.FormBorderStyle = FormBorderStyle.None;
      this.Name = StringTable.aun(-1748549127);
      this.ShowIcon = false;
      this.ShowInTaskbar = false;
      this.SizeGripStyle = SizeGripStyle.Hide;
      this.StartPosition = FormStartPosition.CenterScreen;
      this.Text = StringTable.aun(-1748549127);
      this.TopMost = true;
      this.TransparencyKey = Color.White;
      this.ResumeLayout(false);
      this.PerformLayout();
   }
}
