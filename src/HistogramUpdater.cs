/*
 * An index source registered under a three-hash key that reports itself enabled but yields no
 * indices. Its constructor allocates a 16-row table with one column per eight of the codec's hash
 * bits.
 */
using System;
using System.Collections.Generic;
using FlowUtils;

sealed class HistogramUpdater : IIndexSource
{
	int columnCount;
	int[,] table;

	public HistogramUpdater() : base()
	{
		columnCount = Codec.CodecLimits.GetHashBits() / 8;
		table = new int[16, columnCount];
	}

	public string Key { get { return IndexSourceNames.TINY_3_HASH; } }

	public string GetName() { return Key; }

	public bool IsEnabled { get { return true; } }

	public IEnumerable<int> EnumerateIndices(byte[] data, int index, int length, DateTime time, Codec.FlowDirection direction, int packetNumber)
	{
		yield break;
	}
}
