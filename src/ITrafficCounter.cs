/*
 * Declares a disposable source whose GetCount reports a running total.
 */
using System;

public interface ITrafficCounter : IDisposable
{
    long GetCount();
}
