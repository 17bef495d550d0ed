/// <summary>
/// A token of a flow filter expression, as EnumNameCatalog.ejv returns it.
/// </summary>
internal abstract class BaseNode
{
}

/// <summary>
/// Opening parenthesis.
/// </summary>
internal sealed class n : BaseNode
{
}

/// <summary>
/// The AND operator.
/// </summary>
internal sealed class qm : BaseNode
{
}

/// <summary>
/// The OR operator.
/// </summary>
internal sealed class dk : BaseNode
{
}

/// <summary>
/// A value: an address, network, port or VLAN id.
/// </summary>
internal sealed class oi : BaseNode
{
	private string text;

	public oi(string text)
	{
		this.text = text;
	}

	public string dlr()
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

	public void auu(QType value)
	{
		type = value;
	}

	public QType auu()
	{
		return type;
	}
}
