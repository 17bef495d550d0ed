/// <summary>
/// Holds token text, quote and completion flags, headers, and indices defaulting to -1.
/// </summary>
internal sealed class TokenState : ProtocolLayer
{
    private string text;
    private bool isQuoted;
    private bool isComplete;
    private LayerHeader[] headers;
    private int startIndex = -1;
    private int endIndex = -1;
}
