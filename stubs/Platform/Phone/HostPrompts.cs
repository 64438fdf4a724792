// Stand-in plumbing for the phone host (no phone SDK type): every message box, Guide box or
// other prompt a stand-in opens is registered here, so the phone host can list and answer it, and
// HostOutput is where stand-ins print what the phone would show outside the app (browser, e-mail).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Threading;

namespace Microsoft.Phone.Controls
{
    /// <summary>One open prompt as the host sees it; answered by button index (-1: dismissed).</summary>
    public sealed class HostPrompt
    {
        private readonly Action<int> _answer;
        private readonly Dispatcher _dispatcher;
        private int _closed;

        internal HostPrompt(string kind, string title, string text, IList<string> buttons, Action<int> answer, bool runOnAnsweringThread)
        {
            Kind = kind;
            Title = title ?? string.Empty;
            Text = text ?? string.Empty;
            Buttons = (buttons ?? new string[0]).Select(b => b ?? string.Empty).ToList().AsReadOnly();
            _answer = answer;
            RunsOnAnsweringThread = runOnAnsweringThread;
            _dispatcher = Dispatcher.CurrentDispatcher;
        }

        /// <summary>Who opened it, e.g. "MessageBox", "Guide", "RadMessageBox".</summary>
        public string Kind { get; private set; }
        public string Title { get; private set; }
        public string Text { get; private set; }
        public IList<string> Buttons { get; private set; }
        /// <summary>True when the opener waits on the UI thread (Guide): the answer is not posted to it.</summary>
        public bool RunsOnAnsweringThread { get; private set; }

        /// <summary>
        /// Closes the prompt as if button <paramref name="index"/> was pressed (-1: dismissed with
        /// the back key). Safe from any thread. The answer runs on the thread that opened the prompt
        /// (posted to its dispatcher), or at once when the opener waits on its own thread.
        /// Returns false when the prompt was already closed.
        /// </summary>
        public bool Answer(int index)
        {
            if (Interlocked.Exchange(ref _closed, 1) == 1) return false;
            HostPrompts.Remove(this);
            if (_answer == null) return true;
            if (RunsOnAnsweringThread || _dispatcher.CheckAccess()) _answer(index);
            else _dispatcher.BeginInvoke(() => _answer(index));
            return true;
        }

        /// <summary>Answers by a button's text (case ignored); false when no button has it.</summary>
        public bool Answer(string buttonText)
        {
            int index = IndexOf(buttonText);
            return index >= 0 && Answer(index);
        }

        public int IndexOf(string buttonText)
        {
            for (int i = 0; i < Buttons.Count; i++)
                if (string.Equals(Buttons[i].Trim(), (buttonText ?? string.Empty).Trim(), StringComparison.OrdinalIgnoreCase)) return i;
            return -1;
        }

        public override string ToString()
        {
            return Kind + " \"" + Title + "\": " + Text + " [" + string.Join(" | ", Buttons) + "]";
        }
    }

    /// <summary>The open prompts, oldest first; thread-safe.</summary>
    public static class HostPrompts
    {
        private static readonly List<HostPrompt> _open = new List<HostPrompt>();

        /// <summary>
        /// Registers an open prompt. <paramref name="answer"/> gets the pressed button's index or -1
        /// when dismissed. Pass <paramref name="runOnAnsweringThread"/> true when the opener blocks
        /// its own thread until answered (the answer then runs on the host's input thread).
        /// </summary>
        public static HostPrompt Open(string kind, string title, string text, IList<string> buttons, Action<int> answer, bool runOnAnsweringThread = false)
        {
            var prompt = new HostPrompt(kind, title, text, buttons, answer, runOnAnsweringThread);
            lock (_open) { _open.Add(prompt); }
            return prompt;
        }

        public static IList<HostPrompt> All
        {
            get { lock (_open) { return _open.ToList(); } }
        }

        /// <summary>True while a prompt whose opener blocks its thread is open.</summary>
        public static bool AnyBlocking
        {
            get { lock (_open) { return _open.Any(p => p.RunsOnAnsweringThread); } }
        }

        internal static void Remove(HostPrompt prompt)
        {
            lock (_open) { _open.Remove(prompt); }
        }
    }

    /// <summary>Where stand-ins print what the phone shows outside the app; the host may redirect it.</summary>
    public static class HostOutput
    {
        private static TextWriter _writer;

        public static TextWriter Writer
        {
            get { return _writer ?? Console.Out; }
            set { _writer = value; }
        }

        public static void WriteLine(string line)
        {
            TextWriter writer = Writer;
            lock (writer) { writer.WriteLine(line); }
        }
    }
}
