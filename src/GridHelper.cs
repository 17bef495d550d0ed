using System.Windows.Forms;

internal static class GridHelper
{
    /// <summary>
    /// A key for the set of selected rows, the same whatever order they were selected in, so a
    /// worker can tell whether the selection it started from is still the current one.
    /// </summary>
    internal static int GetSelectionKey(DataGridViewSelectedRowCollection rows)
    {
        int key = rows.Count;
        foreach (DataGridViewRow row in rows)
        {
            int h = unchecked((row.Index + 1) * -1640531535);
            key = unchecked(key + (h ^ (h >> 15)));
        }
        return key;
    }

    /// <summary>
    /// Replaces the text of a log box; callable from any thread.
    /// </summary>
    internal static void SetLog(TextBox box, string text)
    {
        OnUiThread(box, () => box.Text = text);
    }

    /// <summary>
    /// Appends to a log box; callable from any thread.
    /// </summary>
    internal static void AppendLog(TextBox box, string text)
    {
        OnUiThread(box, () => box.AppendText(text));
    }

    private static void OnUiThread(Control control, MethodInvoker action)
    {
        if (control.InvokeRequired)
        {
            control.Invoke(action);
        }
        else
        {
            action();
        }
    }
}
