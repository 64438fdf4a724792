// One run of the app on the phone host, inside its own load context: owns the UI thread (its
// dispatcher), creates the app, raises its lifetime events, runs the commands of the README and
// prints the screen. After each command the UI thread runs until it is idle: nothing queued and
// nothing run for a quiet period, or waiting on a prompt the user must answer.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Marketplace;
using Microsoft.Phone.Shell;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;

namespace PhoneHosting
{
    public sealed class PhoneSession
    {
        private readonly string _appTypeName;
        private readonly int _quiet;
        private readonly int _cap;
        private readonly StringWriter _output = new StringWriter();
        private readonly Stopwatch _clock = Stopwatch.StartNew();
        private readonly Thread _uiThread;
        private Dispatcher _dispatcher;
        private volatile bool _stop;
        private volatile bool _busy;
        private long _lastActivity;
        private object _app;
        private PhoneApplicationFrame _frame;

        public PhoneSession(string appTypeName, bool trial, int quietMilliseconds, int capMilliseconds)
        {
            _appTypeName = appTypeName;
            _quiet = quietMilliseconds;
            _cap = capMilliseconds;
            LicenseInformation.TrialForTests = trial;
            HostOutput.Writer = _output;
            Keyboard.ReleaseAll();
            TouchPanel.Reset();

            var ready = new ManualResetEventSlim();
            _uiThread = new Thread(() =>
            {
                _dispatcher = Dispatcher.CurrentDispatcher;
                ready.Set();
                // Names the app's code resolves (Type.GetType, Assembly.Load) come from this run's context.
                AssemblyLoadContext context = AssemblyLoadContext.GetLoadContext(typeof(PhoneSession).Assembly) ?? AssemblyLoadContext.Default;
                using (context.EnterContextualReflection()) UiLoop();
            });
            _uiThread.Name = "phone UI thread";
            _uiThread.IsBackground = true;
            _uiThread.Start();
            ready.Wait();
        }

        /// <summary>True once the app has closed (or crashed).</summary>
        public bool IsClosed { get; private set; }

        /// <summary>Creates the app, raises Launching, navigates to the first page; answers the screen.</summary>
        public string Start(string uri)
        {
            return Open(() =>
            {
                if (PhoneApplicationService.Current != null) PhoneApplicationService.Current.RaiseLaunching();
                _frame.Navigate(new Uri(uri, UriKind.Relative));
            }) + Screen();
        }

        /// <summary>
        /// A tombstoned app's return: creates the app, raises Activated (instance not preserved) and
        /// navigates again to the last page of <paramref name="journal"/> (Journal's lines), the
        /// others on the back stack.
        /// </summary>
        public string Resume(string journal)
        {
            Uri[] pages = journal.Split('\n').Select(u => new Uri(u, UriKind.Relative)).ToArray();
            return Open(() =>
            {
                if (PhoneApplicationService.Current != null) PhoneApplicationService.Current.RaiseActivated(false);
                _frame.Restore(pages.Take(pages.Length - 1), pages.Last());
            }) + "[app activated, instance not preserved]" + Environment.NewLine;
        }

        /// <summary>The addresses of the pages on the back stack (oldest first) and of the page shown, a line each.</summary>
        public string Journal()
        {
            return OnUi(() => string.Join("\n", _frame.BackStack.Reverse().Select(e => e.Source).Append(_frame.CurrentSource).Select(u => u.OriginalString)));
        }

        /// <summary>Creates the app on the UI thread, then runs <paramref name="begin"/> there; answers what it printed.</summary>
        private string Open(Action begin)
        {
            OnUi(() =>
            {
                try
                {
                    Type appType = FindType(_appTypeName);
                    _app = Activator.CreateInstance(appType);
                    PropertyInfo rootFrame = appType.GetProperty("RootFrame");
                    _frame = (PhoneApplicationFrame)rootFrame.GetValue(_app);
                }
                catch (Exception ex)
                {
                    // Like the phone: an app that cannot be created ends at once.
                    while (ex is TargetInvocationException && ex.InnerException != null) ex = ex.InnerException;
                    HostOutput.WriteLine("[app crashed while starting] " + ex);
                    IsClosed = true;
                    return null;
                }
                begin();
                return null;
            });
            return TakeOutput();
        }

        public string Stop()
        {
            _stop = true;
            return null;
        }

        /// <summary>Runs one command line; answers what the app printed and what the command shows.</summary>
        public string Execute(string line)
        {
            string result;
            try
            {
                result = Command(line.Trim());
            }
            catch (Exception ex)
            {
                result = "[host] " + ex.Message;
            }
            string text = TakeOutput();
            if (!string.IsNullOrEmpty(result)) text += result.TrimEnd() + Environment.NewLine;
            return text;
        }

        private string Command(string line)
        {
            int space = line.IndexOf(' ');
            string verb = (space < 0 ? line : line.Substring(0, space)).ToLowerInvariant();
            string arg = space < 0 ? string.Empty : line.Substring(space + 1).Trim();
            if (IsClosed && verb != "screen" && verb != "tiles") return "[app closed] start it again with: launch <uri>";
            // A Guide box holds the UI thread: only the box (and what needs no UI thread) takes input.
            if (HostPrompts.AnyBlocking && !new[] { "screen", "answer", "back", "tiles", "key", "touch", "release" }.Contains(verb))
                return "(the app waits for an answer) " + HostPrompts.All.Last(p => p.RunsOnAnsweringThread);

            switch (verb)
            {
                case "screen":
                    Idle();
                    return Screen();
                case "tap":
                    return OnUi(() => Tap(arg));
                case "hold":
                    return OnUi(() => Hold(arg));
                case "type":
                    return OnUi(() => TypeText(arg));
                case "answer":
                    return Answer(arg);
                case "back":
                    return Back();
                case "rotate":
                    return OnUi(() => Rotate(arg));
                case "key":
                    return Key(arg);
                case "touch":
                    return Touch(arg);
                case "release":
                    TouchPanel.ReleaseAll();
                    MarkActivity();
                    Idle();
                    return "touch released";
                // Game frames run only when this command asks, n at a time on the UI thread,
                // unlike the phone, where a GameTimer fires on its own at its update interval.
                case "frames":
                    {
                        int n = int.Parse(arg, CultureInfo.InvariantCulture);
                        return OnUi(() => { GameTimer.RunFrames(n); return n + " frames run (" + GameTimer.FramesRun + " in all)"; });
                    }
                case "deactivate":
                    return OnUi(() =>
                    {
                        _frame.LeaveApp(false);
                        if (PhoneApplicationService.Current != null) PhoneApplicationService.Current.RaiseDeactivated();
                        return "[app deactivated]";
                    });
                case "activate":
                    return OnUi(() =>
                    {
                        if (PhoneApplicationService.Current != null) PhoneApplicationService.Current.RaiseActivated(true);
                        _frame.ReturnToApp();
                        return "[app activated]";
                    });
                case "close":
                    return OnUi(() => { CloseApp(); return null; });
                case "tiles":
                    return string.Join(Environment.NewLine, ShellTile.ActiveTiles.Select(t => "tile " + t));
                default:
                    return "[host] unknown command: " + verb + " (screen, tap, hold, type, answer, back, rotate, key, touch, release, frames, deactivate, activate, close, launch, tiles)";
            }
        }

        // ---- the UI thread -------------------------------------------------------------------

        private void UiLoop()
        {
            while (!_stop)
            {
                _dispatcher.WaitForWork(20);
                if (_stop) break;
                _busy = true;
                int ran = RunQueue();
                int loaded = 0;
                try
                {
                    if (_frame != null && !IsClosed) loaded = _frame.UpdateLoaded();
                }
                catch (Exception ex)
                {
                    OnUnhandled(ex);
                }
                if (ran + loaded > 0) MarkActivity();
                _busy = false;
            }
        }

        private int RunQueue()
        {
            int ran = 0;
            while (true)
            {
                try
                {
                    return ran + _dispatcher.ProcessQueue();
                }
                catch (Exception ex)
                {
                    ran++;
                    OnUnhandled(ex);
                }
            }
        }

        /// <summary>Like the phone: the app's UnhandledException hears it; unhandled, the app ends.</summary>
        private void OnUnhandled(Exception ex)
        {
            while (ex is TargetInvocationException && ex.InnerException != null) ex = ex.InnerException;
            bool handled = false;
            try
            {
                Application app = Application.Current;
                if (app != null) handled = app.RaiseUnhandledException(ex);
            }
            catch (Exception inner)
            {
                HostOutput.WriteLine("[host] UnhandledException handler threw: " + inner.Message);
            }
            if (handled)
            {
                HostOutput.WriteLine("[exception, handled by the app] " + ex.GetType().Name + ": " + ex.Message);
                return;
            }
            HostOutput.WriteLine("[app crashed] " + ex);
            IsClosed = true;
        }

        private void CloseApp()
        {
            try
            {
                _frame.LeaveApp(true);
                if (PhoneApplicationService.Current != null) PhoneApplicationService.Current.RaiseClosing();
            }
            finally
            {
                IsClosed = true;
                HostOutput.WriteLine("[app closed]");
            }
        }

        private void MarkActivity()
        {
            Interlocked.Exchange(ref _lastActivity, _clock.ElapsedMilliseconds);
        }

        /// <summary>Runs <paramref name="action"/> on the UI thread, then waits until the thread is idle.</summary>
        private string OnUi(Func<string> action)
        {
            string result = null;
            var done = new ManualResetEventSlim();
            _dispatcher.BeginInvoke(() =>
            {
                try { result = action(); }
                finally { done.Set(); }
            });
            MarkActivity();
            Idle(done);
            if (!done.IsSet)
                return HostPrompts.AnyBlocking ? "(the app waits for an answer) " + HostPrompts.All.Last(p => p.RunsOnAnsweringThread) : "[host] the UI thread is still busy";
            return result;
        }

        private void Idle(ManualResetEventSlim done = null)
        {
            long start = _clock.ElapsedMilliseconds;
            while (_clock.ElapsedMilliseconds - start < _cap)
            {
                if (IsClosed && (done == null || done.IsSet)) return;
                if (_busy && HostPrompts.AnyBlocking) return;
                bool finished = done == null || done.IsSet;
                if (finished && !_busy && _dispatcher.PendingCount == 0
                    && _clock.ElapsedMilliseconds - Interlocked.Read(ref _lastActivity) >= _quiet) return;
                Thread.Sleep(5);
            }
        }

        private string TakeOutput()
        {
            lock (_output)
            {
                string text = _output.ToString();
                _output.GetStringBuilder().Clear();
                return text;
            }
        }

        private Type FindType(string assemblyQualifiedName)
        {
            int comma = assemblyQualifiedName.IndexOf(',');
            string typeName = assemblyQualifiedName.Substring(0, comma).Trim();
            string assemblyName = assemblyQualifiedName.Substring(comma + 1).Trim();
            AssemblyLoadContext context = AssemblyLoadContext.GetLoadContext(typeof(PhoneSession).Assembly) ?? AssemblyLoadContext.Default;
            return context.LoadFromAssemblyName(new AssemblyName(assemblyName)).GetType(typeName, true);
        }

        // ---- input commands --------------------------------------------------------------------

        private string Answer(string buttonText)
        {
            HostPrompt prompt = HostPrompts.All.Reverse().FirstOrDefault(p => p.IndexOf(buttonText) >= 0);
            if (prompt != null)
            {
                prompt.Answer(buttonText);
                MarkActivity();
                Idle();
                return "answered \"" + prompt.Title + "\" with " + buttonText;
            }
            return "[host] no open prompt has a button \"" + buttonText + "\"";
        }

        private string Back()
        {
            HostPrompt prompt = HostPrompts.All.LastOrDefault();
            if (prompt != null)
            {
                prompt.Answer(-1);
                MarkActivity();
                Idle();
                return "dismissed \"" + prompt.Title + "\"";
            }
            return OnUi(() =>
            {
                if (Telerik.Windows.Controls.RadWindow.HandleBackKey()) return "back: window closed";
                if (_frame.PressBackKey())
                {
                    CloseApp();
                    return null;
                }
                return "back";
            });
        }

        private string Rotate(string arg)
        {
            PageOrientation orientation;
            switch (arg.ToLowerInvariant())
            {
                case "portrait": orientation = PageOrientation.PortraitUp; break;
                case "landscape": orientation = PageOrientation.LandscapeLeft; break;
                default:
                    if (!Enum.TryParse(arg, true, out orientation)) return "[host] rotate portrait|landscape";
                    break;
            }
            _frame.SetDeviceOrientation(orientation);
            return "orientation: " + _frame.Orientation;
        }

        private string Key(string arg)
        {
            string[] parts = arg.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            Keys key;
            if (parts.Length != 2 || !Enum.TryParse(parts[0], true, out key)) return "[host] key <Keys name> down|up";
            bool down = parts[1].Equals("down", StringComparison.OrdinalIgnoreCase);
            if (!down && !parts[1].Equals("up", StringComparison.OrdinalIgnoreCase)) return "[host] key <Keys name> down|up";
            Keyboard.SetKey(key, down);
            MarkActivity();
            Idle();
            return "key " + key + (down ? " down" : " up");
        }

        private string Touch(string arg)
        {
            string[] parts = arg.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            float x, y;
            if (parts.Length != 2 || !float.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out x)
                || !float.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out y))
                return "[host] touch <x> <y>";
            int id = TouchPanel.Press(x, y);
            MarkActivity();
            Idle();
            return "touch " + id + " at " + x.ToString(CultureInfo.InvariantCulture) + "," + y.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Sets the Text property in a single step, unlike the phone, where the user types through
        /// the on-screen keyboard one key at a time after the box takes focus.
        /// </summary>
        private string TypeText(string arg)
        {
            int space = arg.IndexOf(' ');
            string name = space < 0 ? arg : arg.Substring(0, space);
            string text = space < 0 ? string.Empty : arg.Substring(space + 1);
            FrameworkElement element = Roots().Select(r => r.FindName(name) as FrameworkElement).FirstOrDefault(e => e != null);
            if (element == null) return "[host] no element named " + name;
            PropertyInfo property = element.GetType().GetProperty("Text");
            if (property == null || !property.CanWrite) return "[host] " + name + " takes no text";
            property.SetValue(element, text);
            return "typed into " + name;
        }

        /// <summary>
        /// Finds its target by name or shown text and raises Tap on that element directly, unlike
        /// the phone, where a tap lands at a point on the screen and the element under it is found
        /// by hit testing.
        /// </summary>
        private string Tap(string what)
        {
            ApplicationBarMenuItem barItem;
            FrameworkElement element = Find(what, out barItem);
            if (barItem != null)
            {
                string text = barItem.Text;
                if (!barItem.IsEnabled) return "[host] \"" + text + "\" is disabled";
                barItem.RaiseClick();
                return "tapped app bar \"" + text + "\"";
            }
            if (element == null) return "[host] nothing to tap: " + what;
            return TapElement(element, what);
        }

        private string Hold(string what)
        {
            ApplicationBarMenuItem barItem;
            FrameworkElement element = Find(what, out barItem);
            if (element == null) return "[host] nothing to hold: " + what;
            return HoldElement(element);
        }

        private string TapElement(FrameworkElement element, string what)
        {
            PhoneHeaderedItem headered = element as PhoneHeaderedItem;
            PhoneItemsSelector selector = element.Parent as PhoneItemsSelector;
            if (headered != null && selector != null && element.Name != what)
            {
                selector.SelectedItem = headered;
                return "selected " + Describe(element);
            }
            if (!element.CanBeTouched) return "[host] cannot be touched (hidden or disabled): " + Describe(element);
            element.RaiseTap();
            return "tapped " + Describe(element);
        }

        /// <summary>Touch and keep: Hold bubbles from the element (a context menu opens from it).</summary>
        private string HoldElement(FrameworkElement element)
        {
            if (!element.CanBeTouched) return "[host] cannot be touched (hidden or disabled): " + Describe(element);
            element.RaiseHold();
            return "held " + Describe(element);
        }

        // ---- finding elements -------------------------------------------------------------------

        /// <summary>The trees the user sees: open windows (newest first), then the page.</summary>
        private IEnumerable<FrameworkElement> Roots()
        {
            foreach (var window in Telerik.Windows.Controls.RadWindow.OpenWindows.Reverse()) yield return window;
            if (_frame != null && _frame.Content is FrameworkElement) yield return (FrameworkElement)_frame.Content;
        }

        /// <summary>By x:Name, then by shown text (exact, then the start, then a part), then the app bar.</summary>
        private FrameworkElement Find(string what, out ApplicationBarMenuItem barItem)
        {
            barItem = null;
            List<FrameworkElement> visible = Roots().SelectMany(r => Visible(r)).ToList();
            FrameworkElement byName = visible.FirstOrDefault(e => e.Name == what);
            if (byName != null) return byName;
            Func<string, bool>[] tests =
            {
                t => string.Equals(t.Trim(), what, StringComparison.OrdinalIgnoreCase),
                t => t.Trim().StartsWith(what, StringComparison.OrdinalIgnoreCase),
                t => t.IndexOf(what, StringComparison.OrdinalIgnoreCase) >= 0
            };
            PhoneApplicationPage page = _frame == null ? null : _frame.Content as PhoneApplicationPage;
            List<ApplicationBarMenuItem> bar = page != null && page.ApplicationBar != null && page.ApplicationBar.IsVisible && !Telerik.Windows.Controls.RadWindow.OpenWindows.Any()
                ? page.ApplicationBar.Buttons.Concat(page.ApplicationBar.MenuItems).OfType<ApplicationBarMenuItem>().ToList()
                : new List<ApplicationBarMenuItem>();
            foreach (Func<string, bool> test in tests)
            {
                FrameworkElement byText = visible.FirstOrDefault(e => { string t = OwnText(e); return t != null && test(t); });
                if (byText != null) return byText;
                barItem = bar.FirstOrDefault(b => b.Text != null && test(b.Text));
                if (barItem != null) return null;
            }
            return null;
        }

        /// <summary>The elements shown: collapsed subtrees and ones that take no input are left out.</summary>
        private static IEnumerable<FrameworkElement> Visible(FrameworkElement element)
        {
            if (element.Visibility == Visibility.Collapsed || !element.IsHitTestVisible) yield break;
            yield return element;
            foreach (FrameworkElement child in element.LogicalChildren.ToList())
                if (child != null)
                    foreach (FrameworkElement e in Visible(child)) yield return e;
        }

        /// <summary>The text an element shows itself (Text, text content, header or title).</summary>
        private static string OwnText(FrameworkElement element)
        {
            foreach (string name in new[] { "Text", "Content", "Header", "Title" })
            {
                PropertyInfo property = element.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
                if (property == null || property.GetIndexParameters().Length > 0) continue;
                object value;
                try { value = property.GetValue(element); } catch { continue; }
                string text = AsText(value);
                if (text != null) return text;
            }
            return null;
        }

        /// <summary>A value shown as text: strings and numbers, and data items with their own ToString.</summary>
        private static string AsText(object value)
        {
            if (value == null || value is DependencyObject) return null;
            if (value is string) return (string)value;
            if (value is IFormattable) return ((IFormattable)value).ToString(null, CultureInfo.InvariantCulture);
            MethodInfo toString = value.GetType().GetMethod("ToString", Type.EmptyTypes);
            return toString != null && toString.DeclaringType != typeof(object) ? value.ToString() : null;
        }

        // ---- the screen --------------------------------------------------------------------------

        private string Screen()
        {
            var text = new StringBuilder();
            if (IsClosed)
            {
                text.AppendLine("[app closed]");
                return text.ToString();
            }
            PhoneApplicationPage page = _frame == null ? null : _frame.Content as PhoneApplicationPage;
            if (page == null)
            {
                text.AppendLine("(no page)");
            }
            else
            {
                text.AppendLine("page " + _frame.CurrentSource + " (" + page.GetType().Name + ", " + page.Orientation + ")");
                Dump(page, 1, text);
                ApplicationBar bar = page.ApplicationBar;
                if (bar != null)
                {
                    text.Append("  app bar" + (bar.IsVisible ? "" : " [hidden]") + (bar.Mode == ApplicationBarMode.Minimized ? " [minimized]" : "") + ":");
                    foreach (ApplicationBarMenuItem button in bar.Buttons.OfType<ApplicationBarMenuItem>())
                        text.Append(" [" + button.Text + (button.IsEnabled ? "" : " (disabled)") + "]");
                    text.AppendLine();
                    if (bar.MenuItems.Count > 0)
                        text.AppendLine("  app bar menu: " + string.Join(", ", bar.MenuItems.OfType<ApplicationBarMenuItem>().Select(m => m.Text + (m.IsEnabled ? "" : " (disabled)"))));
                }
            }
            foreach (var window in Telerik.Windows.Controls.RadWindow.OpenWindows)
            {
                text.AppendLine("window:");
                Dump(window, 1, text);
            }
            foreach (HostPrompt prompt in HostPrompts.All)
                text.AppendLine("prompt " + prompt.Kind + " \"" + prompt.Title + "\": " + prompt.Text + " [" + string.Join(" | ", prompt.Buttons) + "]");
            return text.ToString();
        }

        private static void Dump(FrameworkElement element, int depth, StringBuilder text)
        {
            text.Append(new string(' ', depth * 2)).AppendLine(Describe(element));
            if (element.Visibility == Visibility.Collapsed) return;
            foreach (FrameworkElement child in element.LogicalChildren.ToList())
                if (child != null) Dump(child, depth + 1, text);
        }

        private static string Describe(FrameworkElement element)
        {
            var line = new StringBuilder(element.GetType().Name);
            if (!string.IsNullOrEmpty(element.Name)) line.Append(" #").Append(element.Name);
            string own = OwnText(element);
            if (own != null) line.Append(" \"").Append(own.Replace("\n", "\\n").Replace("\r", "")).Append('"');
            if (element.Visibility == Visibility.Collapsed) line.Append(" [collapsed]");
            if (!element.IsHitTestVisible) line.Append(" [no input]");
            if (element.Opacity < 1) line.Append(" [opacity ").Append(element.Opacity.ToString(CultureInfo.InvariantCulture)).Append(']');
            object enabled = Read(element, "IsEnabled");
            if (enabled is bool && !(bool)enabled) line.Append(" [disabled]");
            object isChecked = Read(element, "IsChecked");
            if (isChecked is bool) line.Append((bool)isChecked ? " [on]" : " [off]");
            object running = Read(element, "IsRunning");
            if (running is bool && (bool)running) line.Append(" [running]");
            object selected = Read(element, "IsSelected");
            if (selected is bool && (bool)selected) line.Append(" [selected]");
            PhoneItemsSelector selector = element.Parent as PhoneItemsSelector;
            if (selector != null && selector.SelectedItem == element) line.Append(" [selected]");
            object source = Read(element, "Source");
            object uri = source == null ? null : Read(source, "UriSource");
            if (uri != null) line.Append(" image=").Append(uri);
            return line.ToString();
        }

        private static object Read(object target, string name)
        {
            PropertyInfo property = target.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
            if (property == null || property.GetIndexParameters().Length > 0) return null;
            try { return property.GetValue(target); } catch { return null; }
        }
    }
}
