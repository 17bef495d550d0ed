/*
 * Entry point: it records an activation with a path beside the executable, then runs MainForm only
 * when the license instance's TryGetSetting succeeds. On failure it shows an error box, and if the
 * user presses OK and a DNS lookup returns any address, it starts a process named by a
 * string-table entry.
 */
using System;
using System.Net;
using System.Windows.Forms;

internal static class Startup
{
    [STAThread]
private static void Main(string[] args)
    {
        var directory = System.IO.Path.GetDirectoryName(Application.ExecutablePath);
        char separator = System.IO.Path.DirectorySeparatorChar;
        LicenseInfo.RecordActivation(directory + separator+StringTable.aun(-1748556413), LicenseInfo.TaldadexProduct.CapLoader);
        string message;
        if (LicenseInfo.GetInstance().TryGetSetting(out message))
        {
            // A null or empty message is not shown.
            if (!string.IsNullOrEmpty(message))
            {
                MessageBox.Show(message, StringTable.aun(-1748556397), MessageBoxButtons.OK);
            }
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm());
        }
        else
        {
            if (MessageBox.Show(StringTable.aun(-1748534000), StringTable.aun(-1748534047), MessageBoxButtons.OKCancel, MessageBoxIcon.Error) == DialogResult.OK)
            {
                // Errors from the lookup or the process start are swallowed, and the program then
                // ends.
                try
                {
                    // Has internet connectivity?
                    IPHostEntry hostEntry = Dns.GetHostEntry(StringTable.aun(-1748534024));
                    if (hostEntry != null && hostEntry.AddressList.Length > 0)
                    {
                        System.Diagnostics.Process.Start(StringTable.aun(-1748534060));
                    }
                }
                catch
                {
                }
            }
        }
    }
}
