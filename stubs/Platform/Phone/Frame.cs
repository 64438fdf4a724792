// Stand-in for the phone SDK's frame and page (Microsoft.Phone.Controls.PhoneApplicationFrame,
// PhoneApplicationPage): the frame finds a page's class from the x:Class of the embedded .xaml its
// URI names, keeps a back stack of live pages, passes query strings, navigation modes, the back key
// and the orientation to pages, and raises Loaded as elements enter the shown tree.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Xml;
using Microsoft.Phone.Shell;

namespace Microsoft.Phone.Controls
{
    public partial class PhoneApplicationFrame : ContentControl
    {
        /// <summary>Where a page is shown when the app is left (deactivated or closed).</summary>
        public static readonly Uri ExternalUri = new Uri("app://external/");

        private readonly List<JournalEntry> _backStack = new List<JournalEntry>();
        private readonly HashSet<FrameworkElement> _loaded = new HashSet<FrameworkElement>(ReferenceEqualityComparer.Instance);
        private PageOrientation _deviceOrientation = PageOrientation.PortraitUp;

        public PhoneApplicationFrame()
        {
            NavigationService = new NavigationService(this);
        }

        public NavigationService NavigationService { get; private set; }

        public event NavigatedEventHandler Navigated;
        public event NavigationFailedEventHandler NavigationFailed;

        /// <summary>The URI of the page shown (as navigated to, with its query).</summary>
        public Uri CurrentSource { get; private set; }

        public bool CanGoBack { get { return _backStack.Count > 0; } }

        /// <summary>The back stack, most recent page first.</summary>
        public IEnumerable<JournalEntry> BackStack { get { return _backStack.AsEnumerable().Reverse().ToList(); } }

        /// <summary>The orientation of the shown page (the device's when the page supports it).</summary>
        public PageOrientation Orientation
        {
            get { PhoneApplicationPage page = Content as PhoneApplicationPage; return page != null ? page.Orientation : _deviceOrientation; }
        }

        /// <summary>Starts a navigation; like the phone's it completes later, on this frame's dispatcher.</summary>
        public bool Navigate(Uri source)
        {
            if (source == null) throw new ArgumentNullException("source");
            Dispatcher.BeginInvoke(() => NavigateNow(source, NavigationMode.New, null));
            return true;
        }

        public void GoBack()
        {
            if (!CanGoBack) throw new InvalidOperationException("There is no page to go back to.");
            Dispatcher.BeginInvoke(() =>
            {
                if (!CanGoBack) return;
                JournalEntry entry = _backStack[_backStack.Count - 1];
                NavigateNow(entry.Source, NavigationMode.Back, entry);
            });
        }

        public JournalEntry RemoveBackEntry()
        {
            if (_backStack.Count == 0) return null;
            JournalEntry entry = _backStack[_backStack.Count - 1];
            _backStack.RemoveAt(_backStack.Count - 1);
            return entry;
        }

        private void NavigateNow(Uri uri, NavigationMode mode, JournalEntry entry)
        {
            PhoneApplicationPage old = Content as PhoneApplicationPage;

            PhoneApplicationPage page = entry == null ? null : entry.Page;
            if (page == null)
            {
                try
                {
                    page = CreatePage(uri);
                }
                catch (Exception ex)
                {
                    Exception error = ex is TargetInvocationException && ex.InnerException != null ? ex.InnerException : ex;
                    var failed = new NavigationFailedEventArgs();
                    if (NavigationFailed != null) NavigationFailed(this, failed);
                    throw new InvalidOperationException("Navigation to " + uri + " failed: " + error.Message, error);
                }
            }

            if (mode == NavigationMode.Back) _backStack.Remove(entry);
            else if (old != null) _backStack.Add(new JournalEntry(CurrentSource, old));

            var args = new NavigationEventArgs(uri, mode);
            if (old != null) old.OnNavigatedFrom(args);

            page.NavigationService = NavigationService;
            page.NavigationContext = new NavigationContext(NavigationContext.ParseQuery(uri));
            page.ApplyOrientation(_deviceOrientation, false);
            CurrentSource = uri;
            Content = page;
            if (Navigated != null) Navigated(this, args);
            page.OnNavigatedTo(args);
            UpdateLoaded();
        }

        /// <summary>The app is left (deactivated, or closed when <paramref name="closing"/>): the page hears it.</summary>
        public void LeaveApp(bool closing)
        {
            PhoneApplicationPage page = Content as PhoneApplicationPage;
            if (page == null) return;
            var args = new NavigationEventArgs(ExternalUri, closing ? NavigationMode.Back : NavigationMode.New);
            page.OnNavigatedFrom(args);
        }

        /// <summary>The app is back in front with its pages kept: the page is navigated to again.</summary>
        public void ReturnToApp()
        {
            PhoneApplicationPage page = Content as PhoneApplicationPage;
            if (page == null) return;
            var args = new NavigationEventArgs(CurrentSource, NavigationMode.Back);
            if (Navigated != null) Navigated(this, args);
            page.OnNavigatedTo(args);
            UpdateLoaded();
        }

        /// <summary>
        /// A tombstoned app's return: the back stack holds the earlier pages' addresses (their pages
        /// are made again when the user goes back) and the page shown is made again and navigated to.
        /// </summary>
        public void Restore(IEnumerable<Uri> backStack, Uri current)
        {
            foreach (Uri source in backStack) _backStack.Add(new JournalEntry(source, null));
            Dispatcher.BeginInvoke(() => NavigateNow(current, NavigationMode.Back, null));
        }

        /// <summary>
        /// The hardware back key: the page may cancel it; otherwise the frame goes back. Returns
        /// true when there is nothing to go back to (the phone then closes the app).
        /// </summary>
        public bool PressBackKey()
        {
            PhoneApplicationPage page = Content as PhoneApplicationPage;
            if (page != null)
            {
                var args = new CancelEventArgs();
                page.OnBackKeyPress(args);
                if (args.Cancel) return false;
            }
            if (CanGoBack)
            {
                GoBack();
                return false;
            }
            return true;
        }

        /// <summary>The device is turned: the shown page follows when it supports the new orientation.</summary>
        public void SetDeviceOrientation(PageOrientation orientation)
        {
            _deviceOrientation = orientation;
            PhoneApplicationPage page = Content as PhoneApplicationPage;
            if (page != null) page.ApplyOrientation(orientation, true);
        }

        /// <summary>
        /// Raises Loaded on the elements that entered the shown tree (the page) and forgets those that
        /// left it (they hear Loaded again when they come back). Returns how many entered or left.
        /// </summary>
        public int UpdateLoaded()
        {
            int raised = 0;
            for (int round = 0; round < 10; round++)
            {
                var order = new List<FrameworkElement>();
                var present = new HashSet<FrameworkElement>(ReferenceEqualityComparer.Instance);
                FrameworkElement root = Content as FrameworkElement;
                if (root != null) Collect(root, order, present);

                List<FrameworkElement> gone = _loaded.Where(e => !present.Contains(e)).ToList();
                List<FrameworkElement> added = order.Where(e => !_loaded.Contains(e)).ToList();
                if (gone.Count == 0 && added.Count == 0) break;
                foreach (FrameworkElement element in gone)
                {
                    _loaded.Remove(element);
                    raised++;
                }
                foreach (FrameworkElement element in added)
                {
                    _loaded.Add(element);
                    element.RaiseLoadedEvent();
                    raised++;
                }
            }
            return raised;
        }

        // Children before their parent, as Loaded reaches them.
        private static void Collect(FrameworkElement element, List<FrameworkElement> order, HashSet<FrameworkElement> present)
        {
            if (!present.Add(element)) return;
            foreach (FrameworkElement child in element.LogicalChildren.ToList())
                if (child != null) Collect(child, order, present);
            order.Add(element);
        }

        /// <summary>Makes the page whose .xaml the URI names (by the x:Class of the embedded resource).</summary>
        private static PhoneApplicationPage CreatePage(Uri uri)
        {
            Type type = FindPageType(uri);
            if (type == null) throw new InvalidOperationException("No page is found for " + uri + ".");
            return (PhoneApplicationPage)Activator.CreateInstance(type);
        }

        public static Type FindPageType(Uri uri)
        {
            string path = uri.OriginalString;
            int cut = path.IndexOfAny(new[] { '?', '#' });
            if (cut >= 0) path = path.Substring(0, cut);
            string assemblyName = null;
            int component = path.IndexOf(";component/", StringComparison.OrdinalIgnoreCase);
            if (component >= 0)
            {
                assemblyName = path.Substring(0, component).TrimStart('/');
                path = path.Substring(component + ";component/".Length);
            }
            path = path.TrimStart('/');

            foreach (Assembly assembly in HostAssemblies.Loaded)
            {
                if (assembly.IsDynamic) continue;
                if (assemblyName != null && !string.Equals(assembly.GetName().Name, assemblyName, StringComparison.OrdinalIgnoreCase)) continue;
                string resource = assembly.GetManifestResourceNames().FirstOrDefault(n => string.Equals(n, path, StringComparison.OrdinalIgnoreCase));
                if (resource == null) continue;
                using (Stream stream = assembly.GetManifestResourceStream(resource))
                using (XmlReader reader = XmlReader.Create(stream))
                {
                    reader.MoveToContent();
                    string className = reader.GetAttribute("Class", "http://schemas.microsoft.com/winfx/2006/xaml");
                    if (className != null) return assembly.GetType(className, true);
                }
            }
            return null;
        }
    }

    public partial class PhoneApplicationPage : UserControl
    {
        public PhoneApplicationPage() { }

        public NavigationService NavigationService { get; internal set; }
        public NavigationContext NavigationContext { get; internal set; }

        public ApplicationBar ApplicationBar { get { return Get<ApplicationBar>(); } set { Set(value); } }

        public PageOrientation Orientation { get { return Get<PageOrientation>(); } set { Set(value); } }
        public SupportedPageOrientation SupportedOrientations { get { return Get<SupportedPageOrientation>(); } set { Set(value); } }

        public event EventHandler<CancelEventArgs> BackKeyPress;
        public event EventHandler<OrientationChangedEventArgs> OrientationChanged;

        protected override T DefaultOf<T>(string name)
        {
            if (name == "Orientation") return (T)(object)PageOrientation.PortraitUp;
            if (name == "SupportedOrientations") return (T)(object)SupportedPageOrientation.Portrait;
            return base.DefaultOf<T>(name);
        }

        protected internal virtual void OnNavigatedTo(NavigationEventArgs e) { }
        protected internal virtual void OnNavigatedFrom(NavigationEventArgs e) { }

        protected internal virtual void OnBackKeyPress(CancelEventArgs e)
        {
            EventHandler<CancelEventArgs> handler = BackKeyPress;
            if (handler != null) handler(this, e);
        }

        protected internal virtual void OnOrientationChanged(OrientationChangedEventArgs e)
        {
            EventHandler<OrientationChangedEventArgs> handler = OrientationChanged;
            if (handler != null) handler(this, e);
        }

        /// <summary>
        /// Turns the page to the device's orientation if it supports it; true when it turned.
        /// OrientationChanged is raised on every turn when <paramref name="always"/>, else only
        /// between portrait and landscape (a page shown in its own orientation hears nothing).
        /// </summary>
        internal bool ApplyOrientation(PageOrientation device, bool always)
        {
            bool landscape = (device & PageOrientation.Landscape) != 0;
            SupportedPageOrientation supported = SupportedOrientations;
            PageOrientation target;
            if (landscape) target = supported == SupportedPageOrientation.Portrait ? PageOrientation.PortraitUp : device;
            else target = supported == SupportedPageOrientation.Landscape ? PageOrientation.LandscapeLeft : device;
            PageOrientation old = Orientation;
            if (target == old) return false;
            Orientation = target;
            if (always || ((old ^ target) & PageOrientation.Landscape) != 0) OnOrientationChanged(new OrientationChangedEventArgs(target));
            return true;
        }
    }
}
