/// <summary>
/// NOT node: negates its single child.
/// </summary>
internal sealed class qr : FlowSet
{
	public qr(FlowSet parent) : base(parent)
	{
	}
}

/// <summary>
/// AND node: true when every child is.
/// </summary>
internal sealed class df : FlowSet
{
	public df(FlowSet parent) : base(parent)
	{
	}
}

/// <summary>
/// OR node: true when any child is.
/// </summary>
internal sealed class he : FlowSet
{
	public he(FlowSet parent) : base(parent)
	{
	}
}

/// <summary>
/// Parenthesised group. It is the root of the expression inside it (no parent), so operators
/// stop climbing there; on ')' its single child is moved to the enclosing node, czr().
/// </summary>
internal sealed class mb : FlowSet
{
	private FlowSet enclosing;

	public mb(FlowSet enclosing) : base(null)
	{
		this.enclosing = enclosing;
	}

	public FlowSet czr()
	{
		return enclosing;
	}
}
