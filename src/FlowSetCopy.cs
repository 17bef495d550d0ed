/// <summary>
/// Adds no members; its constructor passes the source FlowSet straight to the base constructor.
/// </summary>
internal sealed class FlowSetCopy : FlowSet
{
   public FlowSetCopy(FlowSet source)
      : base(source)
   {
   }
}
