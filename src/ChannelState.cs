/// <summary>
/// Holds a fixed byte kind and a mutable int counter, which the constructor starts at 1.
/// </summary>
internal sealed class ChannelState
{
	internal ChannelState(byte kind)
	{
		this.kind = kind;
		this.SetCounter(1);
	}

	internal byte GetKind()
	{
		return this.kind;
	}

	internal int GetCounter()
	{
		return this.counter;
	}

	internal void SetCounter(int value)
	{
		this.counter = value;
	}

	private readonly byte kind;

	private int counter;
}
