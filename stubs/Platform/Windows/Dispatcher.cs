// Stand-in for the phone UI runtime's dispatcher (System.Windows.Threading.Dispatcher): actions
// posted from any thread are queued and run on the thread that owns the dispatcher, when that
// thread (the phone host's UI thread) processes its queue.
using System;
using System.Collections.Generic;
using System.Threading;

namespace System.Windows.Threading
{
    public class Dispatcher
    {
        [ThreadStatic]
        private static Dispatcher _current;

        private readonly Queue<Action> _queue = new Queue<Action>();
        private readonly object _lock = new object();
        private readonly AutoResetEvent _posted = new AutoResetEvent(false);

        public Thread Thread { get; private set; }

        public Dispatcher() { Thread = Thread.CurrentThread; }

        /// <summary>The dispatcher of the calling thread, made on first use.</summary>
        public static Dispatcher CurrentDispatcher
        {
            get { return _current ?? (_current = new Dispatcher()); }
        }

        public bool CheckAccess() { return Thread.CurrentThread == Thread; }

        public void BeginInvoke(Action action)
        {
            lock (_lock) { _queue.Enqueue(action); }
            _posted.Set();
        }

        public void BeginInvoke(Delegate method, params object[] args)
        {
            BeginInvoke(() => method.DynamicInvoke(args));
        }

        public int PendingCount
        {
            get { lock (_lock) { return _queue.Count; } }
        }

        /// <summary>Runs every queued action, including ones queued meanwhile; returns how many ran.</summary>
        public int ProcessQueue()
        {
            int count = 0;
            while (true)
            {
                Action next;
                lock (_lock)
                {
                    if (_queue.Count == 0) return count;
                    next = _queue.Dequeue();
                }
                next();
                count++;
            }
        }

        /// <summary>Waits until something is posted or the time runs out.</summary>
        public bool WaitForWork(int milliseconds)
        {
            if (PendingCount > 0) return true;
            return _posted.WaitOne(milliseconds);
        }
    }
}
