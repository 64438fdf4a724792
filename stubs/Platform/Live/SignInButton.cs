// Stand-in for the Live SDK's sign-in button (Microsoft.Live.Controls.SignInButton). Sign-in is not
// rebuilt: tapping the button (the host's tap raises its click) signs in at once and raises
// SessionChanged with Status Connected and a new session; tapping it again signs out (Status
// Unknown, no session).
using System;
using System.Windows.Controls;

namespace Microsoft.Live.Controls
{
    public partial class SignInButton : Button
    {
        public SignInButton()
        {
            Content = "Sign in";
        }

        public string ClientId { get { return Get<string>(); } set { Set(value); } }
        public string Scopes { get { return Get<string>(); } set { Set(value); } }

        /// <summary>The session made by the last sign-in, or null when signed out.</summary>
        private LiveConnectSession Session { get; set; }

        public event EventHandler<LiveConnectSessionChangedEventArgs> SessionChanged;

        protected override void OnClick()
        {
            base.OnClick();
            LiveConnectSessionStatus status;
            if (Session == null)
            {
                Session = new LiveConnectSession();
                status = LiveConnectSessionStatus.Connected;
                Content = "Sign out";
            }
            else
            {
                Session = null;
                status = LiveConnectSessionStatus.Unknown;
                Content = "Sign in";
            }
            EventHandler<LiveConnectSessionChangedEventArgs> handler = SessionChanged;
            if (handler != null) handler(this, new LiveConnectSessionChangedEventArgs(status, Session));
        }
    }
}
