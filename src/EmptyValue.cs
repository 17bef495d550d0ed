/*
 * A BaseNode subtype that adds no fields, members or construction logic.
 */
using SharedUtils;

sealed class EmptyValue : BaseNode
{
	public EmptyValue()
	{
	}
}
