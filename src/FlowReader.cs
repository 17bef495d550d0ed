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

	/// <summary>
	/// One index per packet from the turn it belongs to (a turn is a run of packets in one
	/// direction), the packet's place in its turn and the direction; the payload is not read.
	/// </summary>
	public IEnumerable<int> EnumerateIndices(byte[] @as, int by, int @do, DateTime @if, Codec.FlowDirection @in, int ip)
	{
		if (@in != currentState)
		{
			currentState = @in;
			position++;
			readCount = 0;
		}
		readCount++;
		yield return (@in == Codec.FlowDirection.ServerToClient ? Codec.CodecLimits.GetVectorSize() / 2 : 0) + Math.Min(position, 15) * 32 + Math.Min(readCount, 31);
	}

	public bool IsEnabled()
	{
		return true;
	}
}
