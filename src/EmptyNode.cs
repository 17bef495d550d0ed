/// <summary>
/// A BaseNode subclass that adds no members of its own.
/// </summary>
internal sealed class EmptyNode : BaseNode
{
	public EmptyNode()
	{
	}
}
