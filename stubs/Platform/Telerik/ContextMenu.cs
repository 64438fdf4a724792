// Stand-in for the Telerik phone context menu (Telerik.Windows.Controls.RadContextMenu,
// RadContextMenuItem): attached to an element (RadContextMenu.ContextMenu), it opens when a Hold
// reaches that element: Opening is raised with the focused element (the held element's nearest
// ancestor of the FocusedElementType set on the owner) and, unless cancelled, the menu is shown in
// an open RadWindow with the focused element's DataContext, so a tap on an item runs its command.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Telerik.Windows.Controls
{
    public partial class ContextMenuOpeningEventArgs : EventArgs
    {
        public ContextMenuOpeningEventArgs(UIElement focusedElement) { FocusedElement = focusedElement; }

        /// <summary>The held element's ancestor of the owner's FocusedElementType, or null.</summary>
        public UIElement FocusedElement { get; private set; }
        public bool Cancel { get; set; }
    }

    public partial class RadContextMenu : ItemsControl
    {
        private const string ContextMenuKey = "RadContextMenu.ContextMenu";
        private const string FocusedElementTypeKey = "RadContextMenu.FocusedElementType";

        private readonly RadWindow _popup = new RadWindow();

        public RadContextMenu()
        {
            _popup.WindowClosed += (s, e) => { _popup.Content = null; };
        }

        public event EventHandler<ContextMenuOpeningEventArgs> Opening;

        /// <summary>The element the menu is attached to.</summary>
        public FrameworkElement Owner { get; private set; }

        public static RadContextMenu GetContextMenu(DependencyObject element)
        {
            return element.GetValue(ContextMenuKey) as RadContextMenu;
        }

        public static void SetContextMenu(DependencyObject element, RadContextMenu menu)
        {
            FrameworkElement owner = element as FrameworkElement;
            RadContextMenu old = GetContextMenu(element);
            if (old != null && owner != null) { owner.Hold -= old.OnOwnerHold; old.Owner = null; }
            element.SetValue(ContextMenuKey, menu);
            if (menu != null && owner != null)
            {
                menu.Owner = owner;
                owner.Hold += menu.OnOwnerHold;
            }
        }

        public static Type GetFocusedElementType(DependencyObject element)
        {
            return element.GetValue(FocusedElementTypeKey) as Type;
        }

        public static void SetFocusedElementType(DependencyObject element, Type type)
        {
            element.SetValue(FocusedElementTypeKey, type);
        }

        private void OnOwnerHold(object sender, GestureEventArgs e)
        {
            if (e.Handled) return;
            e.Handled = true;
            OpenFrom(e.OriginalSource as FrameworkElement);
        }

        /// <summary>
        /// What a hold on <paramref name="held"/> (inside the owner) does: raises Opening with the
        /// focused element and, unless cancelled, opens the menu for it. True when it opened.
        /// </summary>
        public bool OpenFrom(FrameworkElement held)
        {
            if (Owner == null) return false;
            Type focusedType = GetFocusedElementType(Owner);
            FrameworkElement focused = held;
            if (focusedType != null)
            {
                focused = null;
                for (FrameworkElement e = held; e != null && e != Owner; e = e.Parent)
                {
                    if (focusedType.IsInstanceOfType(e)) { focused = e; break; }
                }
            }
            var args = new ContextMenuOpeningEventArgs(focused);
            EventHandler<ContextMenuOpeningEventArgs> handler = Opening;
            if (handler != null) handler(this, args);
            if (args.Cancel) return false;
            DataContext = focused != null ? focused.DataContext : Owner.DataContext;
            _popup.Content = this;
            _popup.IsOpen = true;
            return true;
        }

        /// <summary>Closes the menu (after an item was tapped, or by the back key).</summary>
        public void Close()
        {
            _popup.IsOpen = false;
        }
    }

    /// <summary>A tap runs its Command with its CommandParameter and closes the menu.</summary>
    public partial class RadContextMenuItem : ContentControl
    {
        public ICommand Command { get { return Get<ICommand>(); } set { Set(value); } }
        public object CommandParameter { get { return Get<object>(); } set { Set(value); } }

        protected override void OnTap(GestureEventArgs e)
        {
            base.OnTap(e);
            if (e.Handled || !IsEnabled) return;
            e.Handled = true;
            RadContextMenu menu = Parent as RadContextMenu;
            if (menu != null) menu.Close();
            ICommand command = Command;
            object parameter = CommandParameter;
            if (command != null && command.CanExecute(parameter)) command.Execute(parameter);
        }
    }
}
