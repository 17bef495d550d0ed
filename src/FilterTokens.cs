/// <summary>
/// A token of a flow filter expression, as EnumNameCatalog.Tokenize returns it.
/// </summary>
internal abstract class BaseNode
{
}

/// <summary>
/// Opening parenthesis.
/// </summary>
internal sealed class OpenGroupToken : BaseNode
{
}

/// <summary>
/// The AND operator.
/// </summary>
internal sealed class AndOperatorToken : BaseNode
{
}

/// <summary>
/// The OR operator.
/// </summary>
internal sealed class OrOperatorToken : BaseNode
{
}

/// <summary>
/// A value: an address, network, port or VLAN id.
/// </summary>
internal sealed class FilterValueToken : BaseNode
{
	private string text;

	public FilterValueToken(string text)
	{
		this.text = text;
	}

	public string GetText()
	{
		return text;
	}
}

/// <summary>
/// Holds the type keyword picked in a filter expression.
/// </summary>
internal sealed class RecordKinds : BaseNode
{
	public enum QType
	{
		host,
		net,
		port,
		vlan
	}

	private QType type;

	public void Type(QType value)
	{
		type = value;
	}

	public QType Type()
	{
		return type;
	}
}
