/*
 * Index source whose name comes from the string table and which always reports itself unconfirmed.
 */
using System;
using System.Collections.Generic;

internal sealed partial class SequenceIndexer : IIndexSource
{
    public SequenceIndexer()
    {
    }

    public string GetName()
    {
        return StringTable.aun(-1748563787);
    }

    public bool IsConfirmed()
    {
        return false;
    }
}
