/*
 * Hosts the recent-games list and lets its context menu open only on a list item. The constructor
 * tells the menu to resolve focus to list items, and menu_Opening cancels the menu when no item is
 * found.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Telerik.Windows.Controls;
using vneslightmangopublic1.DB;
using vneslightmangopublic1.ViewModel;

namespace vneslightmangopublic1.Controls
{
    public partial class RecentList
    {
        public RecentList()
        {
            InitializeComponent();
            RadContextMenu.SetFocusedElementType(recentListbox, typeof(RadDataBoundListBoxItem));
        }

        void menu_Opening(object sender, ContextMenuOpeningEventArgs e)
        {
            var item = e.FocusedElement as RadDataBoundListBoxItem;
            if(item == null)
            e.Cancel = true;
        }
    }
}
