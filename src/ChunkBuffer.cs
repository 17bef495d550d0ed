/*
 * Holds a slice of a byte array and the UTC time it was created.
 */
using System;

internal sealed class ChunkBuffer
{
	public byte[] Data;

	public int Offset;

	public int Length;

	public DateTime Timestamp = DateTime.UtcNow.AddTicks(1L);

	public ChunkBuffer()
		: base()
	{
	}
}
