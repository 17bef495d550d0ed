/*
 * Window form that lets the user pick a numeric index and shows text for it, with an optional
 * value box and an action button whose label repeats the window title. The constructor builds the
 * controls, stores the provider that turns an index into text, then fires the index-change handler
 * once so the output matches the starting index. Control setup, every event handler, index
 * setting, disposal and action building each forward to a routine fetched from
 * ResourceLoader.OpenStore(), which receives the dialog itself plus the call's own arguments.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

internal sealed class InputDialog : Form
{
    /// <summary>
    /// Set in the constructor before the first index-change dispatch, so that dispatch can already
    /// use it.
    /// </summary>
    private IndexToText textProvider;
    private IContainer components;
    private NumericUpDown indexInput;
    private TextBox outputBox;
    private Label indexLabel;
    private Label outputLabel;
    private Label valueLabel;
    private TextBox valueBox;
    public Button ActionButton;

    public InputDialog(IndexToText @provider, String @winTitle, String @initVal, Boolean @getOnly)
    {
        // Runs before the lines below, which set properties on ActionButton, valueBox and the
        // labels.
        InitializeComponent();
        this.Text = @winTitle;
        ActionButton.Text = "Apply changes to " + @winTitle + " Filter";
        textProvider = @provider;
        valueBox.Text = @initVal;
        HandleIndexChanged(indexInput, new EventArgs());
        // The value label and box are shown only when getOnly is true and hidden otherwise.
        valueLabel.Visible = @getOnly;
        valueBox.Visible = @getOnly;
    }

    public String GetCaption() => @"-- " + ActionButton.Text + " --";


    public void SetIndex(uint @resVal) => ResourceLoader.OpenStore().InvokeAction(ResourceLoader.GetResourceStream(),"&.oQ#'K6dD", new object[] { this, @resVal });

    private void HandleActionClick(object @sender, EventArgs @e) => ResourceLoader.OpenStore().InvokeAction(ResourceLoader.GetResourceStream(), "&.oQ0'MoP]", new object[] { this, @sender, @e });

    private void HandleFormClosing(object @sender, FormClosingEventArgs @e) => ResourceLoader.OpenStore().InvokeAction(ResourceLoader.GetResourceStream(), "&.oP`'FPZm", new object[] { this, @sender, @e });

    private void HandleIndexChanged(object @sender, EventArgs @e) => ResourceLoader.OpenStore().InvokeAction(ResourceLoader.GetResourceStream(), "&.oP['GhN$", new object[] { this, @sender, @e });

    private void HandleKeyPress(object @sender, KeyPressEventArgs @e) => ResourceLoader.OpenStore().InvokeAction(ResourceLoader.GetResourceStream(), "&.oOV'JU@>", new object[] { this, @sender, @e });
        
    /// <summary>
    /// Returns the Action produced by the dispatched routine from this dialog and the given string
    /// handler; HandlerClosure pairs such a handler with an owning dialog.
    /// </summary>
    public Action BuildAction(Func<String, String> @handler) => (Action)ResourceLoader.OpenStore().InvokeFunction(ResourceLoader.GetResourceStream(),"T<d=!Zw1B{8e\"0Bp*86\u0060Bs y;\u0062({",new Object[]{this,@handler});

    protected override void Dispose(Boolean @disposing) => ResourceLoader.OpenStore().InvokeAction(ResourceLoader.GetResourceStream(), "&.oO9'K$XB", new object[] { this, @disposing });

    private void InitializeComponent() => ResourceLoader.OpenStore().InvokeAction(ResourceLoader.GetResourceStream(), "&.oO3'Hn5.", new object[] { this });

    private sealed class HandlerClosure
    {
        public Func<String, String> handler;
        public InputDialog owner;
    }

    /// <summary>
    /// Maps an unsigned index value to the text shown for it.
    /// </summary>
    public delegate String IndexToText(uint @threshold);
}
