/*
 * Holds the state of a resumable int-producing sequence: the constructor sets its starting state
 * and records the managed ID of the thread that created it.
 */
using System.Threading;

internal static partial class AsyncStateMachines
{
    internal sealed partial class ResumableState : oe<int>, IResultProvider, dj<int>, IResettable, ISessionHandle
    {
        private int state;

        private int step;

        private int initialThreadId;

        private int position;

        public int result;

        [System.Diagnostics.DebuggerHidden]
        public ResumableState(int initialState)
        {
            this.state = initialState;
            this.initialThreadId = Thread.CurrentThread.ManagedThreadId;
        }
    }
}
