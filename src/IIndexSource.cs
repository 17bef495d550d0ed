using FlowUtils;
using System;
using System.Collections.Generic;

/// <summary>
/// Turns one packet's payload slice into feature-vector indices for a model.
/// </summary>
public interface IIndexSource
{
    /// <summary>
    /// Only payload[index .. index+length) is meant to be read; packetNumber counts packets within
    /// the flow.
    /// </summary>
    IEnumerable<int> EnumerateIndices(byte[] payload, int index, int length, DateTime time, Codec.FlowDirection direction, int packetNumber);
}
