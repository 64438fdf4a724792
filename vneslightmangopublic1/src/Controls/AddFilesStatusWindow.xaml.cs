/*
 * Shows a full-screen status dialog while files are added. The control places itself inside a
 * Telerik RadWindow that it owns, and callers drive it through Open, SetTitle, SetStatus and
 * Close. The title and status setters queue their updates on the UI dispatcher, so they can be
 * called from a worker thread while files are processed. The window ignores the back button and
 * taps outside it, so it closes only through Close or the close button.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.ComponentModel;
using Microsoft.Phone.Controls;
using Telerik.Windows.Controls;

namespace vneslightmangopublic1.Controls
{
    public partial class AddFilesStatusWindow : UserControl, INotifyPropertyChanged
    {
        public AddFilesStatusWindow()
        {
            InitializeComponent();
            _parent = new Telerik.Windows.Controls.RadWindow 
            { 
                IsFullScreen = true,
                IsClosedOnBackButton = false,
                IsClosedOnOutsideTap = false
            };
            _parent.Content = this;
            CanClose = true;
            // Bindings on the close button resolve against this control, so they see CanClose and
            // its change notifications.
            CloseButton.DataContext = this;
        }

        public void SetStatus(string text)
        {
            // BeginInvoke queues the assignment rather than running it, so the text appears after
            // the caller returns; several calls are applied in the order they were made.
            Dispatcher.BeginInvoke(new Action(() => { Status.Text = text; }));
        }

        public void SetTitle(string text)
        {
            Dispatcher.BeginInvoke(new Action(() => { Title.Text = text; }));
        }

        #region Bindable Properties
        
        public const string CanClosePropertyName = "CanClose";
        
        private bool _canClose;
        public bool CanClose
        {
            get
            {
                return _canClose;
            }

            set
            {
                // Equal values return early, so bindings are told about CanClose only when it
                // really changes.
                if (_canClose == value)
                {
                    return;
                }

                _canClose = value;
                
                RaisePropertyChanged(CanClosePropertyName);
            }
        }

        /// <summary>
        /// Parent window
        /// </summary>
        Telerik.Windows.Controls.RadWindow _parent;

        public event PropertyChangedEventHandler PropertyChanged;
        private void RaisePropertyChanged(string propertyName)
        {
            // The handler is copied first so that a subscriber leaving between the check and the
            // call cannot cause a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (null != handler)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

        #region Event handlers

        public void Open()
        {
            _parent.IsOpen = true;
        }

        public void Close()
        {
            _parent.IsOpen = false;
        }

        private void CloseOnClick(object sender, RoutedEventArgs e)
        {
            _parent.IsOpen = false;
        }

        #endregion
    }
}
