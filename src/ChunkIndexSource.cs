/*
 * An index source registered under a connection-based key that reports itself disabled and yields
 * no indices for any packet passed to it.
 */
using System;
using System.Collections.Generic;
using FlowUtils;

sealed class ChunkIndexSource : IIndexSource
{

	public ChunkIndexSource() : base()
	{
	}

	public string Key { get { return IndexSourceNames.PROTOFLOW_IS_CONNECTION_BASED; } }

	public string GetName() { return Key; }

	public bool IsEnabled { get { return false; } }

	public IEnumerable<int> EnumerateIndices(byte[] data, int offset, int length, DateTime time, Codec.FlowDirection direction, int packetNumber)
	{
		yield break;
	}
}
