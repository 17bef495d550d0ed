using System.Windows.Forms;

internal static class MenuHelper
{
    /// <summary>
    /// Greys out a menu entry that is shown for information only.
    /// </summary>
    internal static void DisableItem(ToolStripItem item)
    {
        item.Enabled = false;
    }
}
