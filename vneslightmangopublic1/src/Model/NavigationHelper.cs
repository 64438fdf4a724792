/*
 * Builds relative page URIs, with the index and an optional save-state slot in the query string,
 * and navigates the application's root frame.
 */
using System;
using Microsoft.Phone.Controls;
using System.Windows;

namespace vneslightmangopublic1.Model
{
    public static class NavigationHelper
    {
        public static void Navigate(string uri)
        {
            var rootFrame = ((App)Application.Current).RootFrame;
            rootFrame.Navigate(new Uri(uri, UriKind.Relative));
        }

        public static void GoToDetailsPage(int index)
        {
            var uriString = String.Format("/DetailsPage.xaml?index={0}", index);
            Navigate(uriString);
        }

        public static void GoToGamePage(int index)
        {
            var uriString = String.Format("/GamePage.xaml?index={0}", index);
            Navigate(uriString);
        }

        public static void GoToGamePage(int index, int saveState)
        {
            // For example, index 3 and saveState 1 give "/GamePage.xaml?index=3&savestate=1".
            var uriString = String.Format("/GamePage.xaml?index={0}&savestate={1}", index, saveState);
            Navigate(uriString);
        }

        public static void GoBack()
        {
            var rootFrame = ((App)Application.Current).RootFrame;
            // With an empty back stack, GoBack does nothing.
            if (rootFrame.CanGoBack)
                rootFrame.GoBack();
        }
    }
}
