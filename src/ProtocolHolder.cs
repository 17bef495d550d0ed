/// <summary>
/// A node that stores one QProtocol choice, from any to igmp, through a setter and a getter that
/// are both named Protocol.
/// </summary>
internal sealed class ProtocolHolder : BaseNode
{
	public enum QProtocol
	{
		any,
		Gre,
		Ip6,
		Ip,
		tcp,
		udp,
		Sctp,
		icmp,
		icmp6,
		igmp
	}

	private QProtocol protocol;

	public void Protocol(QProtocol value)
	{
		protocol = value;
	}

	public QProtocol Protocol()
	{
		return protocol;
	}

	public ProtocolHolder()
		: base()
	{
	}
}
