using FlowUtils;
using System;
using System.Collections;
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

    /// <summary>
    /// Names the source's codec in a protocol model.
    /// </summary>
    string GetName();
}

/// <summary>
/// What the hand-written iterators (the index sources', the hosts' port lists) share: their state,
/// Current and the enumerable plumbing. Each iterator's MoveNext is its own; Bind copies the
/// arguments that the creating method stored into the fields that MoveNext reads, so each
/// enumeration starts from them.
/// </summary>
internal abstract class IteratorBase<T> : IEnumerable<T>, IEnumerator<T>
{
    protected int state;
    protected T current;
    protected int initialThreadId;

    public T Current { get { return current; } }

    object IEnumerator.Current { get { return current; } }

    bool IEnumerator.MoveNext() { return false; }

    public void Dispose() { }

    public void Reset() { throw new NotSupportedException(); }

    public IEnumerator<T> GetEnumerator()
    {
        IteratorBase<T> iterator = state == -2 && initialThreadId == Environment.CurrentManagedThreadId ? this : (IteratorBase<T>)MemberwiseClone();
        iterator.state = 0;
        iterator.Bind();
        return iterator;
    }

    IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

    protected virtual void Bind() { }
}
