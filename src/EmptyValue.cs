using SharedUtils;

/// <summary>
/// The NOT operator.
/// </summary>
sealed class EmptyValue : BaseNode
{
	public EmptyValue()
	{
	}
}
