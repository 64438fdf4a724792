using System;
using System.Text;
using Xunit;

namespace Tests.App
{
    [Collection("app")]
    public class LaunchTests
    {
        [Fact]
        public void FirstRunListsTheDemoGamesAndASecondStartKeepsThem()
        {
            using (var app = new AppSession())
            {
                string screen = app.Start();

                Assert.Contains("page /MainPage.xaml", screen);
                foreach (string game in new[] { "Alpha Demo", "Bravo Demo", "Charlie Demo" })
                {
                    Assert.True(AppSession.FileExists("roms/" + game + ".nes"), game);
                    Assert.Equal(2, Count(screen, "\"" + game + "\""));
                }
                Assert.Contains("TextBlock \"a\"", screen);
                Assert.Contains("app bar: [add game]", screen);
                Assert.Contains("app bar menu: settings, send feedback, about", screen);
                Assert.DoesNotContain("answer", screen);

                string again = app.Run("launch /MainPage.xaml");

                Assert.Equal(2, Count(again, "\"Alpha Demo\""));
                Assert.DoesNotContain("prompt", again);
            }
        }

        [Fact]
        public void AnUnknownDeviceAsksForItsGeneration()
        {
            using (var app = new AppSession())
            {
                Environment.SetEnvironmentVariable("VNES_DEVICE_NAME", "Prototype 1");
                string screen = app.Start();

                Assert.Contains("Unknown device", screen);
                app.Run("answer first");
                Assert.DoesNotContain("Unknown device", app.Screen());
            }
        }

        [Fact]
        public void AKeyboardIsOfferedForPlay()
        {
            using (var app = new AppSession())
            {
                Environment.SetEnvironmentVariable("VNES_KEYBOARD", "true");
                string screen = app.Start();

                Assert.Contains("Keyboard found", screen);
            }
        }

        private static int Count(string text, string part)
        {
            int count = 0;
            for (int at = text.IndexOf(part); at >= 0; at = text.IndexOf(part, at + 1)) count++;
            return count;
        }
    }
}
