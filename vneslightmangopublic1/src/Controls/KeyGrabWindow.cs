/*
 * Lets the user pick a keyboard key in a full-screen modal window and hands the choice back
 * through a callback. The constructor builds the window once: a title, a text block that shows the
 * current key, and a close button. Show seeds the key, stores the callback, starts a timer that
 * polls the XNA keyboard and opens the window. Each tick shows the first pressed key. Hide stops
 * polling, closes the window and passes the last key seen to the callback.
 */
using Microsoft.Xna.Framework.Input;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Telerik.Windows.Controls;

namespace vneslightmangopublic1.Controls
{
    public class KeyGrabWindow
    {
        /// <summary>
        /// Set by Show, replaced on each tick that sees a pressed key, and read by Hide when it
        /// calls the callback.
        /// </summary>
        private Keys _currentKey;
        private System.Windows.Threading.DispatcherTimer _timer;
        private TextBlock _textBlock;
        private RadModalWindow _window;
        private Action<Keys> _callback;

        public KeyGrabWindow()
        {
            _window = new RadModalWindow {IsFullScreen = true};
            var border = new Border
            {
                BorderBrush = new SolidColorBrush(Colors.White),
                BorderThickness = new Thickness(2)
            };
            var stackPanel = new StackPanel();
            var titleBlock = new TextBlock
            {
                Text = "Press the desired key",
                Style = (Application.Current.Resources["PhoneTextTitle2Style"] as Style)
            };
            _textBlock = new TextBlock
            {
                HorizontalAlignment = HorizontalAlignment.Center,
                Style = (Application.Current.Resources["PhoneTextTitle2Style"] as Style)
            };
            _timer = new System.Windows.Threading.DispatcherTimer();
            // 0.016666666 s is about 16.7 ms, so the keyboard is polled roughly 60 times a second
            // while the timer runs.
            _timer.Interval = TimeSpan.FromSeconds(.016666666);
            _timer.Tick += OnTick;
            var button = new Button
            {
                Content = "close",
                HorizontalAlignment = HorizontalAlignment.Center,
                Width = 150
            };
            // The close button goes through Hide, so closing this way still reports the chosen
            // key.
            button.Click += (s, e) => Hide();

            stackPanel.Children.Add(titleBlock);
            stackPanel.Children.Add(_textBlock);
            stackPanel.Children.Add(button);
            border.Child = stackPanel;
            _window.Content = border;
        }

        private void OnTick(object sender, EventArgs e)
        {
            var state = Microsoft.Xna.Framework.Input.Keyboard.GetState();
            var keys = state.GetPressedKeys();
            // When no key is held the previous choice stays, so letting go of a key keeps it
            // selected. When several keys are held, the first entry of the array wins.
            if (keys.Length > 0)
            {
                _currentKey = keys[0];
                _textBlock.Text = _currentKey.ToString();
            }
        }

        /// <summary>
        /// Must run before Hide, because Hide calls the stored callback. The key passed in is shown
        /// at once and is returned unchanged if nothing is pressed.
        /// </summary>
        public void Show(Keys currentKey, Action<Keys> callback)
        {
            _currentKey = currentKey;
            _textBlock.Text = _currentKey.ToString();
            _callback = callback;
            _timer.Start();
            _window.IsOpen = true;
        }

        public void Hide()
        {
            _timer.Stop();
            _window.IsOpen = false;
            // The callback runs after polling has stopped and the window has closed. If Show never
            // ran, _callback is null and this call throws.
            _callback(_currentKey);
        }
    }

}
