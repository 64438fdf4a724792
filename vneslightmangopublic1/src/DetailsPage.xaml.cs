using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using GalaSoft.MvvmLight;
using vneslightmangopublic1.ViewModel;

namespace vneslightmangopublic1 {
    public partial class DetailsPage : PhoneApplicationPage {


        public DetailsPage() {
            InitializeComponent();
        }


        /// <summary>
        /// Only a fresh navigation reads the query; going back keeps the existing DataContext. The
        /// query is cleared after reading.
        /// </summary>
        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e) {
            if (e.NavigationMode == System.Windows.Navigation.NavigationMode.New) {
                string index = NavigationContext.QueryString["index"];
                NavigationContext.QueryString.Clear();
                int entryIndex = Int32.Parse(index);


                // The view model and application bar are set up once the page has loaded, not
                // during navigation; the handler removes itself, so a later Loaded (coming back to
                // the page) keeps them.
                RoutedEventHandler onLoaded = null;
                onLoaded = (s1, e1) => {
                    this.Loaded -= onLoaded;

                    DetailsViewModel VM = App.Locator.Details;


                    VM.LoadEntry(entryIndex, true);
                    ApplicationBar = VM.CreateApplicationBar();

                    DataContext = VM;

                };
                this.Loaded += onLoaded;
            }
            base.OnNavigatedTo(e);

        }
        protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e) {

            base.OnNavigatedFrom(e);
        }

    }
}
