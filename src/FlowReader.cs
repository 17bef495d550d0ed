using System;
using System.Collections.Generic;

internal sealed partial class FlowReader : IIndexSource
{
	private Codec.FlowDirection currentState;

	private int readCount;

	private int position;

	public FlowReader()
	{
		currentState = Codec.FlowDirection.Unknown;
		readCount = 0;
		position = 0;
	}

	public string GetName()
	{
		return StringTable.aun(-1748563520);
	}

	public IEnumerable<int> EnumerateIndices(byte[] @as, int by, int @do, DateTime @if, Codec.FlowDirection @in, int ip)
	{
		return new RateLimitIterator(-2)
		{
			ddx = this,
			ddz = @in,
			deb = @do
		};
	}

	public bool IsEnabled()
	{
		return true;
	}
}
