using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Windows.Forms;
using System.Xml.Serialization;

/// <summary>
/// Asks for a remote flow source as host:port, connects to it and reads the flow list that it
/// sends first. The path of a capture file may be given instead; it is then analysed like any
/// other.
/// </summary>
internal sealed class AddressPickerForm : Form
{
    private TextBox addressBox = new TextBox { Dock = DockStyle.Top };

    private string capturePath;

    private IdleStreamGuard engine;

    private List<FlowUtils.BasicFlow> flows;

    public AddressPickerForm()
    {
        Button openButton = new Button { Text = "Open", Dock = DockStyle.Bottom };
        openButton.Click += OnOpenClick;
        Controls.AddRange(new Control[] { addressBox, openButton });
        AcceptButton = openButton;
        Text = "Remote flows (host:port) or capture file";
        ClientSize = new System.Drawing.Size(360, 50);
        FormBorderStyle = FormBorderStyle.FixedDialog;
        StartPosition = FormStartPosition.CenterParent;
    }

    private void OnOpenClick(object sender, EventArgs e)
    {
        try
        {
            Open(addressBox.Text.Trim());
            DialogResult = DialogResult.OK;
        }
        catch (Exception ex)
        {
            MessageBox.Show(ex.Message);
        }
    }

    /// <summary>
    /// An existing file becomes the capture path; anything else is taken as host:port.
    /// </summary>
    internal void Open(string address)
    {
        if (System.IO.File.Exists(address))
        {
            capturePath = address;
            return;
        }
        int colon = address.LastIndexOf(':');
        TcpClient client = new TcpClient(address.Substring(0, colon).Trim('[', ']'), int.Parse(address.Substring(colon + 1)));
        engine = new IdleStreamGuard(client.GetStream(), client.Close, address);
        engine.WithReadStream(s => flows = (List<FlowUtils.BasicFlow>)new XmlSerializer(typeof(List<FlowUtils.BasicFlow>)).Deserialize(s));
    }

    public string GetCapturePath()
    {
        return capturePath;
    }

    public IdleStreamGuard GetEngine()
    {
        return engine;
    }

    public IEnumerable<FlowUtils.BasicFlow> GetFlows()
    {
        return flows;
    }
}
