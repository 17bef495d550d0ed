/// <summary>
/// Labels for the services table.
/// </summary>
internal static class ServiceTableLabels
{
    /// <summary>
    /// Shown where no protocol is known for a service.
    /// </summary>
    internal const string NotAvailable = "N/A";
}
