// Stand-in for the phone UI runtime's page navigation types (System.Windows.Navigation): the
// arguments the frame passes to pages, the page's NavigationService and NavigationContext, and the
// back stack's entries. The navigation itself is done by Microsoft.Phone.Controls.PhoneApplicationFrame.
using System;
using System.Collections.Generic;
using Microsoft.Phone.Controls;

namespace System.Windows.Navigation
{
    public enum NavigationMode { New, Back, Forward, Refresh, Reset }

    public partial class NavigationEventArgs : EventArgs
    {
        public NavigationEventArgs(Uri uri, NavigationMode navigationMode)
        {
            Uri = uri;
            NavigationMode = navigationMode;
        }

        public Uri Uri { get; private set; }
        public NavigationMode NavigationMode { get; private set; }
    }

    public delegate void NavigatedEventHandler(object sender, NavigationEventArgs e);

    public partial class NavigationFailedEventArgs : EventArgs
    {
    }

    public delegate void NavigationFailedEventHandler(object sender, NavigationFailedEventArgs e);

    /// <summary>A page on the back stack.</summary>
    public partial class JournalEntry
    {
        internal JournalEntry(Uri source, PhoneApplicationPage page)
        {
            Source = source;
            Page = page;
        }

        public Uri Source { get; private set; }

        /// <summary>The page instance kept alive while on the back stack (none after a tombstoned return).</summary>
        internal PhoneApplicationPage Page { get; private set; }
    }

    /// <summary>The query of the URI a page was navigated to, unescaped.</summary>
    public sealed partial class NavigationContext
    {
        internal NavigationContext(IDictionary<string, string> queryString)
        {
            QueryString = queryString;
        }

        public IDictionary<string, string> QueryString { get; private set; }

        internal static IDictionary<string, string> ParseQuery(Uri uri)
        {
            var query = new Dictionary<string, string>();
            string text = uri == null ? string.Empty : uri.OriginalString;
            int mark = text.IndexOf('?');
            if (mark < 0) return query;
            foreach (string pair in text.Substring(mark + 1).Split('&'))
            {
                if (pair.Length == 0) continue;
                int eq = pair.IndexOf('=');
                string key = Uri.UnescapeDataString(eq < 0 ? pair : pair.Substring(0, eq));
                string value = eq < 0 ? string.Empty : Uri.UnescapeDataString(pair.Substring(eq + 1).Replace('+', ' '));
                query[key] = value;
            }
            return query;
        }
    }

    /// <summary>A page's way to its frame's navigation; every call goes to the frame.</summary>
    public sealed partial class NavigationService
    {
        private readonly PhoneApplicationFrame _frame;

        internal NavigationService(PhoneApplicationFrame frame) { _frame = frame; }

        public bool CanGoBack { get { return _frame.CanGoBack; } }

        public bool Navigate(Uri source) { return _frame.Navigate(source); }
        public void GoBack() { _frame.GoBack(); }
        public JournalEntry RemoveBackEntry() { return _frame.RemoveBackEntry(); }
    }
}
