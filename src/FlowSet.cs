using FlowUtils;
using System.Collections.Generic;

internal partial class FlowSet
{
    private FlowSet parent;
    private List<FlowSet> children = new List<FlowSet>();

    public FlowSet(FlowSet parent)
    {
        this.parent = parent;
    }

    public FlowSet Parent() => parent;

    public void Parent(FlowSet parent) => this.parent = parent;

    public FlowSet Child(int index) => children[index];

    public int ChildCount() => children.Count;

    public virtual void Add(FlowSet node) => children.Add(node);

    public virtual void Replace(FlowSet oldNode, FlowSet newNode) => children[children.IndexOf(oldNode)] = newNode;

    /// <summary>
    /// Puts node in this node's place under the parent and makes this node the child of node.
    /// </summary>
    public void WrapIn(FlowSet node)
    {
        parent.Replace(this, node);
        node.Add(this);
        parent = node;
    }

    /// <summary>
    /// Lazily yields the direct children only, not deeper descendants.
    /// </summary>
    public IEnumerable<FlowSet> GetChildren()
    {
        foreach (FlowSet child in children)
            yield return child;
    }
}
