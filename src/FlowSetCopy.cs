internal sealed class FlowSetCopy : FlowSet
{
   /// <summary>
   /// Adds no state; the FlowSet base constructor takes source as the parent.
   /// </summary>
   public FlowSetCopy(FlowSet source)
      : base(source)
   {
   }
}
