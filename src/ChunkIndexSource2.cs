/*
 * An index source keyed by a DNA constant that always reports itself disabled; EnumerateIndices
 * yields nothing, whatever arguments it gets.
 */
using System;
using System.Collections.Generic;
using FlowUtils;

sealed class ChunkIndexSource2 : IIndexSource
{

	public ChunkIndexSource2() : base()
	{
	}

	public string Key { get { return DNA.PROTOFLOW_IS_CONNECTION_BASED; } }

	public string GetName() { return Key; }

	public bool IsEnabled { get { return false; } }

	public IEnumerable<int> EnumerateIndices(byte[] data, int offset, int length, DateTime time, Codec.FlowDirection direction, int value)
	{
		yield break;
	}
}
