namespace FlowUtils.Properties
{
    /// <summary>
    /// The FlowUtils texts: the two parts of the message for a packet added to the wrong flow.
    /// </summary>
    internal static class Resources
    {
        internal static string xAbstractFlow_AddFramePayload_Error => "Packet ";

        internal static string xAbstractFlow_AddFramePayload_Error2 => " does not belong to flow ";
    }
}
