/// <summary>
/// Debug logging stub: WriteDebug has an empty body, and calls to it compile away outside DEBUG
/// builds.
/// </summary>
internal sealed class TraceHelper
{
    [System.Diagnostics.Conditional("DEBUG")]
public static void WriteDebug(string message)
    {
    }
}
