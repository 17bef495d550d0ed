/*
 * A FlowSet node whose children are kept in a BaseNode list reached through GetChildren; Add and
 * Replace always throw.
 */
using System;
using System.Collections.Generic;

internal sealed class ParentNode : FlowSet
{
	public ParentNode(FlowSet parent) : base(parent)
	{
		this.children = new List<BaseNode>();
	}

	public List<BaseNode> GetChildren()
	{
		return this.children;
	}

	public override void Add(FlowSet node)
	{
		throw new Exception(StringTable.Get(-1748549760));
	}

	public override void Replace(FlowSet oldNode, FlowSet newNode)
	{
		throw new Exception(StringTable.Get(-1748549760));
	}

	private List<BaseNode> children;
}
