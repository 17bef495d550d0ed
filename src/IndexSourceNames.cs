/// <summary>
/// Names of the index sources that are keyed by a constant rather than a hidden string.
/// </summary>
internal static class IndexSourceNames
{
    internal const string PROTOFLOW_IS_CONNECTION_BASED = "PROTOFLOW_IS_CONNECTION_BASED";
    internal const string TINY_3_HASH = "TINY_3_HASH";
}
