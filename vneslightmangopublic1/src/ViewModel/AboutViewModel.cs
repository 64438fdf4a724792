/*
 * Gives the about page fixed strings, link targets and two commands that launch phone tasks. The
 * constructor sets the links and Version, then CreateText fills the section headers and bodies,
 * then InitCommands builds the commands. Because every property has a private setter and raises no
 * change notification, all values must be in place before the page binds to them. Both commands
 * share the _openingTask flag. OpenWebPage takes its address as the command parameter, while
 * SendFeedBack builds a mail whose subject repeats AppName and Version.
 */
using GalaSoft.MvvmLight;
using System;
using GalaSoft.MvvmLight.Command;
using Microsoft.Phone.Tasks;
using vneslightmangopublic1.DB;

namespace vneslightmangopublic1.ViewModel
{
    /// <summary>
    /// Fixed text, links and commands for the about page; nothing here changes after construction.
    /// </summary>
    public class AboutViewModel : ViewModelBase
    {
        /// <summary>
        /// Shared guard for both commands: set to true just before a launcher's Show call and back
        /// to false right after it, so it is false at all other times.
        /// </summary>
        private bool _openingTask;

        /// <summary>
        /// These link properties are read-only strings; when one is passed to OpenWebPage it goes
        /// straight into new Uri, so each value here is an absolute address.
        /// </summary>
        public string BatPuncherLink { get; private set; }
        public string SivakGamesLink { get; private set; }
        public string AaronTwitterLink { get; private set; }
        public string TwitterLink { get; private set; }
        public string YoutubeChannelLink { get; private set; }
        public string DevelopmentThreadLink { get; private set; }
        public string AaronLink { get; private set; }

        public string PageHeader { get; private set; }
        public string BodyText { get; private set; }
        public string Version { get; private set; }

        public string GamesHeader { get; private set; }
        public string GamesBody { get; private set; }

        public string InformationHeader { get; private set; }
        public string InformationBody { get; private set; }

        public string ControlsHeader { get; private set; }
        public string ControlsBody { get; private set; }

        public string ThanksHeader { get; private set; }
        public string ThanksBody { get; private set; }

        public string ContactHeader { get; private set; }
        public string ContactBody { get; private set; }
        public string MailIcon { get; private set; }
        public string TwitterIcon { get; private set; }
        public string AppName { get; private set; }

        /// <summary>
        /// Commands
        /// </summary>
        public RelayCommand<string> OpenWebPage { get; private set; }
        /// <summary>
        /// Takes no parameter, because the recipient and subject are fixed inside its lambda.
        /// </summary>
        public RelayCommand SendFeedBack { get; private set; }

        public AboutViewModel()
        {
            // Read from AppSettings again inside CreateText and SendFeedBack, so the about text,
            // the mail subject and this property all follow the same setting.
            AppName = AppSettings.AppName;
            PageHeader = "about";
            TwitterLink = "http://www.twitter.com/jhaledev";
            DevelopmentThreadLink = "http://forum.xda-developers.com/showthread.php?t=1144561";
            YoutubeChannelLink = "http://youtube.com/user/jhalechannel";
            // The shown version is built from the app's version numbers, as in the feedback
            // subject line.
            Version = string.Format("{0}.{1}", AppSettings.VersionMajor, AppSettings.VersionMinor);
            AaronLink = "http://robin-artwork.example/";
            AaronTwitterLink = "https://twitter.com/robinartwork";
            SivakGamesLink = "http://kestrel.example/BK2.html";
            BatPuncherLink = "http://morphcat.de/superbatpuncher/";

            // Order matters only in that both helpers must run inside the constructor, before any
            // binding reads the properties, since later assignments would not notify the page.
            CreateText();
            InitCommands();
        }

        private void CreateText()
        {
            InformationHeader = "information";
            // The app name is joined in at runtime, so the sentence tracks AppSettings.AppName
            // instead of holding a literal name.
            InformationBody = AppSettings.AppName + " was created by Jordan Hale (jhale). Previous versions were based on Sam Porter's NES emulator called vNES, but has since been replaced by a new core specially optimized for WP7.";

            ControlsHeader = "controller artwork";
            ControlsBody = "The new and improved controller graphics were created by the talented Robin Ashford and you can find out more about him on the links below.";

            ThanksHeader = "thanks";
            ThanksBody = "Morgan Lee for giving me ideas on optimizing sound, be sure to check out his emulators Blue Tomato (SMS/GG) and Purple Cherry (GB). Thanks to Casey Brooks, Drew Parker and Quill for helping with graphics, ideas and testing, as well as all the guys over at XDA for providing the great feedback and suggestions. Thanks to Kestrel for creating the Battle Kid series and Morphcat Games for making Super Bat Puncher.";

            ContactHeader = "contact";
            ContactBody = "For feedback or just general support you can contact me via these methods.";

            GamesHeader = "demo games";
            GamesBody = "Battle Kid 2: Mountain of Torment (demo) was created by Kestrel Games and the full cardridge will be available for purchase on www.retrousb.com when it's done. The Super Bat Puncher (demo) was created by Morphcat Games.";

            MailIcon = "mail";
            TwitterIcon = "twitter";
        }

        /// <summary>
        /// The lambdas capture this instance, so the _openingTask guard is per view model and does
        /// not span separate AboutViewModel objects.
        /// </summary>
        private void InitCommands()
        {
            // Make sure the tasks are not shown at the same time
            OpenWebPage = new RelayCommand<string>((url) => {
                // The flag blocks a second launcher while one is being shown, because a double tap
                // could otherwise start two tasks.
                if(_openingTask)
                    return;

                _openingTask = true;

                // The Uri constructor throws on a malformed or relative string, so bound links
                // must be absolute.
                var webBrowser = new WebBrowserTask() {
                    Uri = new Uri(url),
                };
                webBrowser.Show();

                // The flag is cleared right after Show returns, so it only blocks re-entry during
                // the call itself.
                _openingTask = false;
            });

            // Checks the same flag as OpenWebPage, so a browser launch and a mail launch on this
            // instance cannot overlap.
            SendFeedBack = new RelayCommand(() => {
                if(_openingTask)
                    return;

                _openingTask = true;

                // The subject is built from AppName and the Version string; for example, an
                // AppName of Emu with VersionMajor 2 and VersionMinor 5 gives "Emu Version 2.5
                // Feedback".
                var emailComposeTask = new EmailComposeTask() {
                    To = "feedback@jhale.example",
                    Subject = string.Format("{0} Version {1} Feedback", AppSettings.AppName, Version),
                };
                emailComposeTask.Show();

                _openingTask = false;
            });
        }
    }
}
