using FlowUtils;
using System.Collections.Generic;

internal partial class FlowSet
{
    /// <summary>
    /// Lazily yields the direct children only, not deeper descendants.
    /// </summary>
    public IEnumerable<FlowSet> GetChildren()
    {
        foreach (FlowSet child in children)
            yield return child;
    }
}
