// Stand-in for the phone UI runtime's application object (System.Windows.Application) and the
// small value types around it (Size, Rect, alignments, MessageBox). The application keeps its
// resources (App.xaml's, with the phone theme behind them), the root visual, the lifetime objects
// and the unhandled-exception event that the phone host raises; LoadComponent builds a XAML view.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Markup;

namespace System.Windows
{
    public partial class Application
    {
        private static Application _current;
        private readonly ResourceDictionary _resources = new ResourceDictionary { IsApplicationDictionary = true };
        private readonly List<object> _lifetimeObjects = new List<object>();
        private readonly SilverlightHost _host = new SilverlightHost();

        public Application()
        {
            _current = this;
        }

        public static Application Current { get { return _current; } }

        public ResourceDictionary Resources { get { return _resources; } }

        public UIElement RootVisual { get; set; }

        public SilverlightHost Host { get { return _host; } }

        /// <summary>The objects App.xaml lists under Application.ApplicationLifetimeObjects.</summary>
        public IList ApplicationLifetimeObjects { get { return _lifetimeObjects; } }

        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        /// <summary>
        /// Called by the phone host when code it ran threw: raises UnhandledException and answers
        /// whether a handler marked the exception handled (otherwise the app would end).
        /// </summary>
        public bool RaiseUnhandledException(Exception exception)
        {
            var args = new ApplicationUnhandledExceptionEventArgs(exception, false);
            EventHandler<ApplicationUnhandledExceptionEventArgs> handler = UnhandledException;
            if (handler != null) handler(this, args);
            return args.Handled;
        }

        /// <summary>
        /// Builds the tree of the XAML resource "/Assembly;component/Path.xaml" into the component:
        /// the root element's attributes and children are set on the component itself.
        /// </summary>
        public static void LoadComponent(object component, Uri resourceLocator)
        {
            XamlLoader.LoadComponent(component, resourceLocator);
        }

        /// <summary>Looks a key up in the application's resources, then in the phone theme.</summary>
        internal static object LookupResource(object key)
        {
            if (_current != null && _current._resources.ContainsKey(key)) return _current._resources.GetOwn(key);
            return PhoneTheme.Lookup(key);
        }
    }

    public partial class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public ApplicationUnhandledExceptionEventArgs(Exception ex, bool handled)
        {
            ExceptionObject = ex;
            Handled = handled;
        }

        public Exception ExceptionObject { get; set; }
        public bool Handled { get; set; }
    }

    public partial class SilverlightHost
    {
        private readonly Settings _settings = new Settings();
        public Settings Settings { get { return _settings; } }
    }

    public partial class Settings
    {
        public bool EnableFrameRateCounter { get; set; }
    }

    public partial struct Size
    {
        public Size(double width, double height) { }
    }

    public partial struct Rect
    {
        public Rect(double x, double y, double width, double height) { }
    }

    public enum HorizontalAlignment { Center = 1, Stretch = 3 }

    public enum VerticalAlignment { Top = 0, Center = 1 }

    public enum TextWrapping { NoWrap = 1, Wrap = 2 }

    public enum MessageBoxButton { OK = 0 }

    public enum MessageBoxResult { OK = 1 }

    /// <summary>
    /// The phone's system message box. It does not block here: the box is registered with the
    /// phone host's open prompts until the host answers it, and Show answers OK (a one-button
    /// box has no other answer).
    /// </summary>
    public static partial class MessageBox
    {
        public static MessageBoxResult Show(string messageBoxText)
        {
            return Show(messageBoxText, string.Empty, MessageBoxButton.OK);
        }

        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            string[] buttons = button == MessageBoxButton.OK ? new[] { "ok" } : new[] { "ok", "cancel" };
            Microsoft.Phone.Controls.HostPrompts.Open("MessageBox", caption, messageBoxText, buttons, null);
            return MessageBoxResult.OK;
        }
    }
}
