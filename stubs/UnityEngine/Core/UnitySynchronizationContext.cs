// Stand-in for Unity's synchronization context on the main thread: work posted to it from any thread runs in a later
// frame, after Update and the coroutines, on the thread that runs the frames.
using System;
using System.Collections.Generic;
using System.Threading;

namespace UnityEngine
{
    internal sealed class UnitySynchronizationContext : SynchronizationContext
    {
        internal static readonly UnitySynchronizationContext s_Main = new UnitySynchronizationContext();
        private readonly Queue<KeyValuePair<SendOrPostCallback, object>> _queue = new Queue<KeyValuePair<SendOrPostCallback, object>>();

        public override void Post(SendOrPostCallback callback, object state)
        {
            lock (_queue) _queue.Enqueue(new KeyValuePair<SendOrPostCallback, object>(callback, state));
        }

        // Runs what was posted before this call; what that posts waits for the next frame.
        internal void ExecuteTasks()
        {
            int count;
            lock (_queue) count = _queue.Count;
            for (int i = 0; i < count; i++)
            {
                KeyValuePair<SendOrPostCallback, object> work;
                lock (_queue) work = _queue.Dequeue();
                Engine.Guard(() => work.Key(work.Value));
            }
        }

        internal void Clear()
        {
            lock (_queue) _queue.Clear();
        }
    }
}
