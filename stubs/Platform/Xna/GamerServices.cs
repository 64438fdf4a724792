// Stand-in for XNA's Guide message box (Microsoft.Xna.Framework.GamerServices). A box stays open
// until the phone host answers it through the shared prompt registry (HostPrompts, kind "Guide").
// The app waits for it on the UI thread, so the answer completes it on the host's own thread:
// the result is set, the callback runs there (as XNA runs it off the UI thread), and then the
// wait handle is signalled.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Microsoft.Phone.Controls;

namespace Microsoft.Xna.Framework.GamerServices
{
    public enum MessageBoxIcon
    {
        Error = 1,
        Warning = 2,
        Alert = 3
    }

    public class GuideAlreadyVisibleException : Exception
    {
        public GuideAlreadyVisibleException(string message) : base(message) { }
    }

    public static partial class Guide
    {
        private sealed class MessageBoxResult : IAsyncResult
        {
            private readonly ManualResetEvent _done = new ManualResetEvent(false);
            private volatile bool _isCompleted;

            public MessageBoxResult(AsyncCallback callback, object state)
            {
                Callback = callback;
                AsyncState = state;
            }

            public AsyncCallback Callback { get; private set; }
            public object AsyncState { get; private set; }
            public WaitHandle AsyncWaitHandle { get { return _done; } }
            public bool CompletedSynchronously { get { return false; } }
            public bool IsCompleted { get { return _isCompleted; } }
            public int? Result { get; private set; }

            public void Complete(int? result)
            {
                Result = result;
                _isCompleted = true;
            }

            public void Signal() { _done.Set(); }
        }

        private static readonly object _lock = new object();
        private static MessageBoxResult _current;

        /// <summary>True while a Guide message box is open.</summary>
        public static bool IsVisible
        {
            get { lock (_lock) { return _current != null; } }
        }

        /// <summary>Opens a box with one or two buttons; only one Guide box may be open at a time.</summary>
        public static IAsyncResult BeginShowMessageBox(string title, string text, IEnumerable<string> buttons, int focusButton,
            MessageBoxIcon icon, AsyncCallback callback, object state)
        {
            var list = (buttons ?? Enumerable.Empty<string>()).ToList();
            if (list.Count < 1 || list.Count > 2) throw new ArgumentException("A message box has one or two buttons.", "buttons");
            if (focusButton < 0 || focusButton >= list.Count) throw new ArgumentOutOfRangeException("focusButton");

            var result = new MessageBoxResult(callback, state);
            lock (_lock)
            {
                if (_current != null) throw new GuideAlreadyVisibleException("A Guide message box is already open.");
                _current = result;
            }
            HostPrompts.Open("Guide", title, text, list, index => Close(result, index >= 0 ? index : (int?)null), true);
            return result;
        }

        /// <summary>The pressed button's index, or null when the box was dismissed; waits until then.</summary>
        public static int? EndShowMessageBox(IAsyncResult result)
        {
            var box = result as MessageBoxResult;
            if (box == null) throw new ArgumentException("Not a Guide message box result.", "result");
            if (!box.IsCompleted) box.AsyncWaitHandle.WaitOne();
            return box.Result;
        }

        private static void Close(MessageBoxResult box, int? index)
        {
            box.Complete(index);
            lock (_lock)
            {
                if (_current == box) _current = null;
            }
            try
            {
                if (box.Callback != null) box.Callback(box);
            }
            finally
            {
                box.Signal();
            }
        }
    }
}
