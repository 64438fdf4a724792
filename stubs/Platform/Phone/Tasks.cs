// Stand-in for the phone SDK's launchers (Microsoft.Phone.Tasks): there is no browser or mail
// app here, so Show prints what the phone would open or send.
using System;
using Microsoft.Phone.Controls;

namespace Microsoft.Phone.Tasks
{
    public partial class WebBrowserTask
    {
        public Uri Uri { get; set; }

        public void Show()
        {
            if (Uri == null) throw new InvalidOperationException("WebBrowserTask needs a Uri.");
            HostOutput.WriteLine("[browser] " + Uri.OriginalString);
        }
    }

    public partial class EmailComposeTask
    {
        public string To { get; set; }
        public string Subject { get; set; }

        public void Show()
        {
            HostOutput.WriteLine("[email] to: " + To + " | subject: " + Subject);
        }
    }
}
