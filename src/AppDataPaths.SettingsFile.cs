using System.Collections.Generic;
using System.IO;

public sealed partial class AppDataPaths
{
    public IEnumerable<string> GetPaths()
    {
        // Always a single path under the roaming application-data folder.
        var path = Path.Combine(
            System.Environment.GetFolderPath(
                System.Environment.SpecialFolder.ApplicationData),
            StringTable.aun(-1748556686),
            StringTable.aun(-1748556734));
        yield return path;
    }
}
