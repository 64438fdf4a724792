/*
 * Exercises the settings page through AppSession: presets, reset, phone-generation detection,
 * restoring the demo games, keyboard remapping and the about page. Shown reads what the page
 * displays from the screen text, and Stored reads the saved application settings from isolated
 * storage. Comparing the two shows whether a value is only on screen or already written. StoredKey
 * reads a button's key from the app's database file. LaunchTests uses Shown and Stored as well.
 */
using System;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests.App
{
    /// <summary>
    /// Shares the "app" collection with the launch tests, so no two of them run at once against the
    /// same store and environment.
    /// </summary>
    [Collection("app")]
    public class SettingsTests
    {
        [Fact]
        public void APresetAndTheSettingsChangedOnThePageAreSaved()
        {
            using (var app = new AppSession())
            {
                app.Start();
                app.Run("tap settings");
                // A fresh store shows the second-generation values.
                Assert.Equal("sound on, frame skip 1, bitrate 22050", Shown(app.Screen()));

                app.Run("tap presets");
                app.Run("tap 1st gen. with sound");
                // A preset is stored the moment it is tapped, with PhoneGen 1, and its frame skip
                // of 4 differs from the plain first-generation preset.
                Assert.Equal("true 4 8000 1", Stored("UseSound", "FrameSkipCount", "Bitrate", "PhoneGen"));
                app.Run("tap general");
                Assert.Equal("sound on, frame skip 4, bitrate 8000", Shown(app.Screen()));

                app.Run("tap sound");
                app.Run("tap 2");
                app.Run("tap 44100");
                // Changes on the general tab are not stored yet, and the preset's values remain.
                Assert.Equal("true 4 8000", Stored("UseSound", "FrameSkipCount", "Bitrate"));
                app.Run("back");
                // Leaving the page stores them: sound turned off from on, frame skip 2, bitrate
                // 44100.
                Assert.Equal("false 2 44100", Stored("UseSound", "FrameSkipCount", "Bitrate"));

                app.Run("launch /SettingsPage.xaml");
                // A fresh launch of the page reads the stored values back.
                Assert.Equal("sound off, frame skip 2, bitrate 44100", Shown(app.Screen()));
            }
        }

        /// <summary>Reset applies the preset of the generation in use, not a fixed one.</summary>
        [Fact]
        public void ResetAppliesTheCurrentGenerationsPreset()
        {
            using (var app = new AppSession())
            {
                app.Start("/SettingsPage.xaml");
                // Picks frame skip 3 so the reset has a changed value to overwrite.
                app.Run("tap 3");
                app.Run("tap presets");
                app.Run("tap reset settings");
                // The generation in use is 2, so reset writes its preset and drops the frame skip
                // just picked.
                Assert.Equal("true 1 22050 2", Stored("UseSound", "FrameSkipCount", "Bitrate", "PhoneGen"));

                app.Run("tap 1st gen. with sound");
                app.Run("tap reset settings");
                // After the with-sound preset set PhoneGen 1, reset writes the plain
                // first-generation preset, sound off with frame skip 2, not the one just applied.
                Assert.Equal("false 2 8000 1", Stored("UseSound", "FrameSkipCount", "Bitrate", "PhoneGen"));
            }
        }

        [Fact]
        public void ThePhoneGenerationIsChosenByHandOrByTheDevicesName()
        {
            using (var app = new AppSession())
            {
                app.Start("/SettingsPage.xaml");
                app.Run("tap presets");
                app.Run("tap choose phone generation");
                Assert.Contains("[manual | auto detect]", app.Screen());
                // The manual path asks for the generation, and first stores the first-generation
                // preset.
                app.Run("answer manual");
                app.Run("answer first");
                Assert.Equal("false 2 8000 1", Stored("UseSound", "FrameSkipCount", "Bitrate", "PhoneGen"));

                // The default device is a second-generation phone.
                app.Run("tap choose phone generation");
                app.Run("answer auto detect");
                Assert.Contains("Second gen. phone found.", app.Screen());
                app.Run("answer ok");
                // Confirming the detection message stores the second-generation preset with
                // PhoneGen 2, and the general tab shows it.
                Assert.Equal("true 1 22050 2", Stored("UseSound", "FrameSkipCount", "Bitrate", "PhoneGen"));
                app.Run("tap general");
                Assert.Equal("sound on, frame skip 1, bitrate 22050", Shown(app.Screen()));

                // An unknown device falls back to asking.
                Environment.SetEnvironmentVariable("VNES_DEVICE_NAME", "Prototype 1");
                app.Run("tap presets");
                app.Run("tap choose phone generation");
                app.Run("answer auto detect");
                // Detection fails on the unknown name, so the manual question is asked instead,
                // and its answer still sets PhoneGen.
                Assert.Contains("[first | second]", app.Screen());
                app.Run("answer first");
                Assert.Equal("1", Stored("PhoneGen"));
            }
        }

        [Fact]
        public void RestoringTheDemoGamesBringsBackTheDeletedOnes()
        {
            using (var app = new AppSession())
            {
                app.Start();
                app.Run("hold Bravo Demo");
                app.Run("tap delete");
                // Deleting the game removes it from the list on screen.
                Assert.DoesNotContain("Bravo Demo", app.Screen());

                app.Run("tap settings");
                app.Run("tap presets");
                app.Run("tap restore demo games");
                Assert.Contains("Restore complete.", app.Screen());
                app.Run("answer ok");
                app.Run("back");

                Assert.Contains("\"Bravo Demo\"", app.Screen());
                // Restoring brings back both the list entry and the rom file.
                Assert.True(AppSession.FileExists("roms/Bravo Demo.nes"));
            }
        }

        [Fact]
        public void ARemappedKeyIsStoredAndSurvivesARestart()
        {
            using (var app = new AppSession())
            {
                Environment.SetEnvironmentVariable("VNES_KEYBOARD", "true");
                app.Start();
                app.Run("answer ok");
                app.Run("tap settings");
                app.Run("tap keyboard");
                string screen = app.Screen();
                // Each of the eight buttons shows its default key next to its name.
                foreach (string key in new[] { "#up \"Up\"", "#down \"Down\"", "#left \"Left\"", "#right \"Right\"", "#start \"Enter\"", "#select \"LeftControl\"", "#a \"Z\"", "#b \"X\"" })
                    Assert.Contains("Button " + key, screen);

                app.Run("tap a");
                Assert.Contains("Press the desired key", app.Screen());
                // Both key down and key up are sent; the stored key is checked only after the
                // window is closed.
                app.Run("key F down");
                app.Run("key F up");
                app.Run("tap close");

                // The mapping lives in a database table, not in the application settings.
                Assert.Equal("F", StoredKey("A"));
                app.Run("back");
                app.Run("tap Alpha Demo");
                app.Run("key F down");
                // Holding F in a game reaches the core as pad A within three frames.
                Assert.Contains("[core] pad: A", app.Run("frames 3"));

                app.Run("launch /SettingsPage.xaml");
                app.Run("tap keyboard");
                // A relaunch reads F back from the database.
                Assert.Contains("Button #a \"F\"", app.Screen());
            }
        }

        /// <summary>
        /// Closing the key window without a key keeps the key; without a keyboard the tab is gone.
        /// </summary>
        [Fact]
        public void TheKeyWindowKeepsTheKeyUntilOneIsPressedAndNeedsAKeyboard()
        {
            using (var app = new AppSession())
            {
                Environment.SetEnvironmentVariable("VNES_KEYBOARD", "true");
                app.Start();
                app.Run("answer ok");
                app.Run("tap settings");
                app.Run("tap keyboard");
                app.Run("tap b");
                app.Run("tap close");
                // Closing without pressing a key leaves B on its default, X.
                Assert.Equal("X", StoredKey("B"));
                Assert.DoesNotContain("Press the desired key", app.Screen());
            }
            using (var app = new AppSession())
            {
                // This second session sets no keyboard variable of its own.
                string screen = app.Start("/SettingsPage.xaml");
                Assert.DoesNotContain("keyboard", screen);
                Assert.DoesNotContain("KeyboardConfig", screen);
            }
        }

        [Fact]
        public void TheAboutPageShowsItsTextsAndOpensLinksAndFeedback()
        {
            using (var app = new AppSession())
            {
                app.Start();
                app.Run("tap about");
                string screen = app.Screen();
                // Title, version and the demo games heading are all rendered texts.
                Assert.Contains("TextBlock #PageTitle \"about\"", screen);
                Assert.Contains("TextBlock #VersionText \"1.1\"", screen);
                Assert.Contains("TextBlock \"demo games\"", screen);

                // Tapping the game's link opens the browser, and mail opens an email to the
                // feedback address with the version in its subject.
                Assert.Contains("[browser] http://kestrel.example/BK2.html", app.Run("tap battle kid"));
                Assert.Contains("[email] to: feedback@jhale.example | subject: vNESLight Pro Version 1.1 Feedback", app.Run("tap mail"));
            }
        }

        /// <summary>The sound toggle and the selected frame skip and bitrate on the settings page.</summary>
        internal static string Shown(string screen)
        {
            Func<string, string> picked = name =>
            {
                // Finds #name, then lazily skips text without '#', which keeps the match inside
                // that one element, up to the item marked [selected] and its number;
                // "#BitrateListPicker ... [selected] TextBlock \"8000\"" gives 8000, and no
                // selected item gives none.
                Match match = Regex.Match(screen, "#" + name + "[^#]*?\\[selected\\]\\s+TextBlock \"(\\d+)\"");
                return match.Success ? match.Groups[1].Value : "none";
            };
            // The toggle reads on or off, or none when it is not on screen.
            Match sound = Regex.Match(screen, "#soundToggle \"sound\" \\[(on|off)\\]");
            return "sound " + (sound.Success ? sound.Groups[1].Value : "none") + ", frame skip " + picked("FrameSkipListPicker") + ", bitrate " + picked("BitrateListPicker");
        }

        /// <summary>The stored values of the app's settings, space-separated.</summary>
        internal static string Stored(params string[] names)
        {
            // The settings file is UTF-8 JSON, with the values under appSettings.value.
            JsonNode settings = JsonNode.Parse(Encoding.UTF8.GetString(AppSession.Read("__ApplicationSettings")))["appSettings"]["value"];
            // Each value's ToString, joined by spaces: on defaults Stored("UseSound", "Bitrate")
            // gives "true 22050".
            return string.Join(" ", names.Select(n => settings[n].ToString()));
        }

        private static string StoredKey(string button)
        {
            // The database file is read as UTF-8 JSON made of tables that hold rows.
            var db = JsonNode.Parse(Encoding.UTF8.GetString(AppSession.Read("nesdbv2.sdf")));
            // First throws if no row carries the button's name.
            JsonNode row = db["HardwareKeyboardButton"]["rows"].AsArray().First(r => (string)r["Name"] == button);
            // Key holds the XNA Keys value as an int, and its enum name, such as F, is returned.
            return ((Microsoft.Xna.Framework.Input.Keys)(int)row["Key"]).ToString();
        }
    }
}
