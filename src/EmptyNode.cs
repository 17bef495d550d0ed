/// <summary>
/// Closing parenthesis.
/// </summary>
internal sealed class EmptyNode : BaseNode
{
	public EmptyNode()
	{
	}
}
