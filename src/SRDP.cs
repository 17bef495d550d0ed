/// <summary>
/// Labels for the services table.
/// </summary>
internal static class SRDP
{
    /// <summary>
    /// Shown where no protocol is known for a service.
    /// </summary>
    internal const string NAT_NA = "N/A";
}
