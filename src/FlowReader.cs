using System;
using System.Collections.Generic;

internal sealed partial class FlowReader : IIndexSource
{
	private Codec.FlowDirection currentDirection;

	private int packetsInTurn;

	private int turnCount;

	public FlowReader()
	{
		currentDirection = Codec.FlowDirection.Unknown;
		packetsInTurn = 0;
		turnCount = 0;
	}

	public string GetName()
	{
		return StringTable.aun(-1748563520);
	}

	/// <summary>
	/// One index per packet from the turn it belongs to (a turn is a run of packets in one
	/// direction), the packet's place in its turn and the direction; the payload is not read.
	/// </summary>
	public IEnumerable<int> EnumerateIndices(byte[] data, int offset, int length, DateTime timestamp, Codec.FlowDirection direction, int packetNumber)
	{
		if (direction != currentDirection)
		{
			currentDirection = direction;
			turnCount++;
			packetsInTurn = 0;
		}
		packetsInTurn++;
		yield return (direction == Codec.FlowDirection.ServerToClient ? Codec.CodecLimits.GetVectorSize() / 2 : 0) + Math.Min(turnCount, 15) * 32 + Math.Min(packetsInTurn, 31);
	}

	public bool IsEnabled()
	{
		return true;
	}
}
