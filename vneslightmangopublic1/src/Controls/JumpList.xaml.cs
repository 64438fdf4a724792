/*
 * Code-behind for a list control whose grouping follows the cached jumplist-groups setting and
 * whose context menu opens only over a list item. Each Loaded event compares the setting with the
 * last applied value and adds the data service's group descriptor or clears all descriptors.
 */
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using vneslightmangopublic1.DB;
using Telerik.Windows.Controls;
using Telerik.Windows.Data;
using Telerik.Windows;

namespace vneslightmangopublic1.Controls
{
    public partial class JumpList : UserControl
    {
        public JumpList()
        {
            // Required to initialize variables
            InitializeComponent();
            // This makes the menu report the ListBoxItem under the pointer as FocusedElement,
            // which menu_Opening checks.
            RadContextMenu.SetFocusedElementType( JumpListX, typeof( ListBoxItem ) );

            Loaded += OnLoaded;
            _isLoaded = false;
        }

        private bool _lastUseGroups;
        private bool _isLoaded;

        private void OnLoaded( object sender, RoutedEventArgs e )
        {
            // Loaded can fire more than once; only rebuild the groups on first load or when the setting changed.
            AppSettings appSettings = App.Locator.AppSettingsCache.Data;
            bool useGroups = appSettings.UseJumplistGroups;
            // The first load always applies the setting, even when it is false.
            if( (_lastUseGroups != useGroups) || (!_isLoaded) )
            {
                if( useGroups )
                {
                    JumpListX.GroupDescriptors.Add( App.Locator.NESItem.NESItemDataService.Groups() );
                }
                else
                {
                    JumpListX.GroupDescriptors.Clear();
                }

                _lastUseGroups = useGroups;
                _isLoaded = true;
            }
        }

        private void menu_Opening( object sender, ContextMenuOpeningEventArgs e )
        {
            // Opening on empty space gives no ListBoxItem, so the menu is cancelled.
            ListBoxItem jli = ( e.FocusedElement as ListBoxItem );
            if( jli == null )
                e.Cancel = true;
        }
    }
}
