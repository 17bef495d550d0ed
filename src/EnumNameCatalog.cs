using System;
using System.Collections.Generic;

internal sealed class EnumNameCatalog
{
    /// <summary>
    /// Column order: six fixed names, then each protocol enum name, then each type enum name.
    /// </summary>
    internal static IEnumerable<string> GetColumnNames()
    {
        yield return "Unknown";
        yield return "Name";
        yield return "SummedVolume";
        yield return "KeyDomains";
        yield return "KeyFunctions";
        yield return "TransportProtocol";
        foreach (string name in Enum.GetNames(typeof(ProtocolHolder.QProtocol)))
            yield return name;
        foreach (string name in Enum.GetNames(typeof(RecordKinds.QType)))
            yield return name;
    }
}
