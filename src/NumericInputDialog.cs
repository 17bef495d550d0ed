/*
 * A fixed-size modal prompt whose NumericUpDown is limited to [min, max] and starts at min. OK and
 * Cancel set DialogResult through AcceptButton and CancelButton, and the caller reads GetValue
 * afterwards.
 */
using System.Drawing;
using System.Windows.Forms;

/// <summary>
/// Asks for one whole number between min and max (Go to ID).
/// </summary>
internal sealed class NumericInputDialog : Form
{
    private Label promptLabel;
    private NumericUpDown valueInput;
    private Button okButton;
    private Button cancelButton;

    public NumericInputDialog(int min, int max, string title, string prompt)
    {
        InitializeComponent();
        Text = title;
        promptLabel.Text = prompt;
        valueInput.Minimum = min;
        valueInput.Maximum = max;
        valueInput.Value = min;
    }

    public decimal GetValue()
    {
        return valueInput.Value;
    }

    private void InitializeComponent()
    {
        promptLabel = new Label();
        valueInput = new NumericUpDown();
        okButton = new Button();
        cancelButton = new Button();
        ((System.ComponentModel.ISupportInitialize)valueInput).BeginInit();
        SuspendLayout();
        promptLabel.Location = new Point(12, 9);
        promptLabel.Size = new Size(260, 32);
        valueInput.Location = new Point(12, 44);
        valueInput.Size = new Size(260, 20);
        valueInput.Enter += (sender, e) => valueInput.Select(0, valueInput.Text.Length);
        okButton.DialogResult = DialogResult.OK;
        okButton.Location = new Point(116, 74);
        okButton.Size = new Size(75, 23);
        okButton.Text = "OK";
        cancelButton.DialogResult = DialogResult.Cancel;
        cancelButton.Location = new Point(197, 74);
        cancelButton.Size = new Size(75, 23);
        cancelButton.Text = "Cancel";
        AcceptButton = okButton;
        CancelButton = cancelButton;
        ClientSize = new Size(284, 107);
        Controls.Add(promptLabel);
        Controls.Add(valueInput);
        Controls.Add(okButton);
        Controls.Add(cancelButton);
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        MinimizeBox = false;
        ShowInTaskbar = false;
        StartPosition = FormStartPosition.CenterParent;
        ((System.ComponentModel.ISupportInitialize)valueInput).EndInit();
        ResumeLayout(false);
    }
}
