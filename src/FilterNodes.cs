/// <summary>
/// NOT node: negates its single child.
/// </summary>
internal sealed class NotFilterNode : FlowSet
{
	public NotFilterNode(FlowSet parent) : base(parent)
	{
	}
}

/// <summary>
/// AND node: true when every child is.
/// </summary>
internal sealed class AndFilterNode : FlowSet
{
	public AndFilterNode(FlowSet parent) : base(parent)
	{
	}
}

/// <summary>
/// OR node: true when any child is.
/// </summary>
internal sealed class OrFilterNode : FlowSet
{
	public OrFilterNode(FlowSet parent) : base(parent)
	{
	}
}

/// <summary>
/// Parenthesised group. It is the root of the expression inside it (no parent), so operators
/// stop climbing there; on ')' its single child is moved to the enclosing node, Enclosing().
/// </summary>
internal sealed class GroupFilterNode : FlowSet
{
	private FlowSet enclosing;

	public GroupFilterNode(FlowSet enclosing) : base(null)
	{
		this.enclosing = enclosing;
	}

	public FlowSet Enclosing()
	{
		return enclosing;
	}
}
