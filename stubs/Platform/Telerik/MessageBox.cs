// Stand-in for the Telerik phone message box (Telerik.Windows.Controls.RadMessageBox): each box
// is registered as an open prompt (Microsoft.Phone.Controls.HostPrompts) until the phone host
// answers it by one of its buttons or dismisses it; the closed handler then runs on the thread
// that showed the box (the UI thread).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Microsoft.Phone.Controls;

namespace Telerik.Windows.Controls
{
    public enum MessageBoxButtons { OK, OKCancel }

    public enum DialogResult { OK, Cancel }

    public partial class MessageBoxClosedEventArgs : EventArgs
    {
        /// <summary>OK for the first button, Cancel for any other button or a dismissal.</summary>
        public DialogResult Result { get; internal set; }
    }

    public static partial class RadMessageBox
    {
        /// <summary>A box with the buttons "ok" or "ok", "cancel".</summary>
        public static void Show(string title, MessageBoxButtons buttons = MessageBoxButtons.OK, object message = null,
            string checkBoxContent = null, bool isCheckBoxChecked = false, bool vibrate = true,
            HorizontalAlignment horizontalAlignment = HorizontalAlignment.Stretch,
            VerticalAlignment verticalAlignment = VerticalAlignment.Top,
            Action<MessageBoxClosedEventArgs> closedHandler = null)
        {
            string[] contents = buttons == MessageBoxButtons.OKCancel ? new[] { "ok", "cancel" } : new[] { "ok" };
            Open(contents, title, message, closedHandler);
        }

        /// <summary>A box with a button for each of <paramref name="buttonsContent"/>; the first one answers OK.</summary>
        public static void Show(IEnumerable<object> buttonsContent, string title = null, object message = null,
            string checkBoxContent = null, bool isCheckBoxChecked = false, bool vibrate = true,
            HorizontalAlignment horizontalAlignment = HorizontalAlignment.Stretch,
            VerticalAlignment verticalAlignment = VerticalAlignment.Top,
            Action<MessageBoxClosedEventArgs> closedHandler = null)
        {
            object[] contents = (buttonsContent ?? Enumerable.Empty<object>()).ToArray();
            Open(contents, title, message, closedHandler);
        }

        private static void Open(object[] buttons, string title, object message, Action<MessageBoxClosedEventArgs> closedHandler)
        {
            HostPrompts.Open("RadMessageBox", title, message == null ? null : message.ToString(),
                buttons.Select(b => b == null ? string.Empty : b.ToString()).ToList(),
                index =>
                {
                    if (closedHandler == null) return;
                    closedHandler(new MessageBoxClosedEventArgs
                    {
                        Result = index == 0 ? DialogResult.OK : DialogResult.Cancel
                    });
                });
        }
    }
}
