/*
 * Loads every XAML view embedded in the app's assembly and checks that its code-behind fields for
 * named elements are set once it is constructed. The App is built and its Launching event raised
 * first, with the dispatcher queue processed, so views find app-level state in place when they are
 * created.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Threading;
using System.Xml.Linq;
using Xunit;

namespace Tests.App
{
    [Collection("app")]
    public class ViewsTests
    {
        /// <summary>
        /// Every view of the app (pages and controls, AddFilesStatusWindow included) loads its XAML
        /// and finds each element its code-behind names.
        /// </summary>
        [Fact]
        public void EveryViewLoadsAndFindsItsNamedElements()
        {
            using (new AppSession())
            {
                var app = new vneslightmangopublic1.App();
                Microsoft.Phone.Shell.PhoneApplicationService.Current.RaiseLaunching();
                Dispatcher.CurrentDispatcher.ProcessQueue();
                Assembly assembly = typeof(vneslightmangopublic1.App).Assembly;
                // App.xaml is left out because the App was already built above.
                var views = assembly.GetManifestResourceNames().Where(n => n.EndsWith(".xaml") && n != "App.xaml").ToList();
                Assert.Contains("Controls/AddFilesStatusWindow.xaml", views);
                int found = 0;

                foreach (string view in views)
                {
                    XDocument xaml = XDocument.Load(assembly.GetManifestResourceStream(view));
                    // x:Class, in the XAML namespace, names the code-behind type, and GetType with
                    // true throws if that type is missing.
                    string className = (string)xaml.Root.Attribute(XName.Get("Class", "http://schemas.microsoft.com/winfx/2006/xaml"));
                    Type type = assembly.GetType(className, true);

                    object instance = Activator.CreateInstance(type);

                    // Named elements become internal fields of the view's own type, so only fields
                    // declared on it, internal and of a DependencyObject type are checked.
                    var named = type.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly)
                        .Where(f => f.IsAssembly && typeof(DependencyObject).IsAssignableFrom(f.FieldType)).ToList();
                    Assert.All(named, f => Assert.True(f.GetValue(instance) != null, view + ": " + f.Name));
                    found += named.Count;
                }
                // A minimum total keeps the test from passing when no fields are found at all.
                Assert.True(found > 20, found + " named elements");
                Dispatcher.CurrentDispatcher.ProcessQueue();
            }
        }
    }
}
