/*
 * Drives the app end to end through AppSession in launch scenarios: first run, device-generation
 * questions, keyboard detection, deactivation and tombstoning, cleanup of an old store, and
 * pinned-tile launches. Each test starts the app, sends text commands with Run, and checks the
 * screen text that comes back or what was written to isolated storage. WriteTiles writes the tiles
 * file in that same store, so a test can change pins between activations. Count tallies the quoted
 * labels on a screen. Environment variables are always set before Start so the app sees them at
 * launch.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests.App
{
    /// <summary>
    /// xUnit runs the classes of the "app" collection one after another, never in parallel, which
    /// matters because they share process environment variables and the application's isolated
    /// store.
    /// </summary>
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
                // The first start copies the three demo roms into roms and lists each title.
                foreach (string game in new[] { "Alpha Demo", "Bravo Demo", "Charlie Demo" })
                {
                    Assert.True(AppSession.FileExists("roms/" + game + ".nes"), game);
                    // Each quoted title appears exactly twice, and the relaunch below checks the
                    // same count, so a duplicated entry would show up as a higher number.
                    Assert.Equal(2, Count(screen, "\"" + game + "\""));
                }
                Assert.Contains("TextBlock \"a\"", screen);
                Assert.Contains("app bar: [add game]", screen);
                Assert.Contains("app bar menu: settings, send feedback, about", screen);
                // The default device needs no generation question, so no answer prompt appears on
                // the first run.
                Assert.DoesNotContain("answer", screen);

                // A second launch of the main page must neither add the demo games again nor
                // prompt.
                string again = app.Run("launch /MainPage.xaml");

                Assert.Equal(2, Count(again, "\"Alpha Demo\""));
                Assert.DoesNotContain("prompt", again);
            }
        }

        [Fact]
        public void AnUnknownDeviceAsksForItsGeneration()
        {
            foreach (string answer in new[] { "second", "first" })
            {
                using (var app = new AppSession())
                {
                    // The name is set before Start so the device check at launch meets a name it
                    // does not know, and each answer gets its own session so one choice cannot
                    // carry over to the next.
                    Environment.SetEnvironmentVariable("VNES_DEVICE_NAME", "Prototype 1");
                    string screen = app.Start();

                    Assert.Contains("Unknown device", screen);
                    app.Run("answer " + answer);
                    Assert.DoesNotContain("Unknown device", app.Screen());
                    app.Run("tap settings");
                    // First generation gives sound off, frame skip 2 and bitrate 8000; second
                    // gives sound on, frame skip 1 and bitrate 22050.
                    Assert.Equal(answer == "first" ? "sound off, frame skip 2, bitrate 8000" : "sound on, frame skip 1, bitrate 22050",
                        SettingsTests.Shown(app.Screen()));
                }
            }
        }

        [Fact]
        public void AKeyboardIsOfferedForPlay()
        {
            using (var app = new AppSession())
            {
                // The variable must be set before Start, since the keyboard message is part of the
                // launch screen.
                Environment.SetEnvironmentVariable("VNES_KEYBOARD", "true");
                string screen = app.Start();

                Assert.Contains("Keyboard found", screen);
            }
        }

        [Fact]
        public void LeavingAndClosingSaveTheSettingsAndComingBackRechecksPinnedTiles()
        {
            using (var app = new AppSession())
            {
                app.Start();
                app.Run("hold Alpha Demo");
                app.Run("tap pin");
                app.Run("tap settings");
                // Sound starts on, so this tap turns it off, and deactivation must store false
                // before it returns.
                app.Run("tap sound");
                Assert.Contains("[app deactivated]", app.Run("deactivate"));
                Assert.Equal("false", SettingsTests.Stored("UseSound"));

                WriteTiles("[{\"Uri\":\"/\"}]"); // unpinned on the start screen meanwhile
                // Activation with the instance kept still rechecks the tiles, so after the pin was
                // removed outside the app, Alpha Demo's unpin item is collapsed.
                app.Run("activate");
                app.Run("back");
                app.Run("hold Alpha Demo");
                Assert.Contains("RadContextMenuItem \"unpin\" [collapsed]", app.Screen());
                // Pins again so the tombstoned pass below starts from a pinned tile.
                app.Run("tap pin");

                // Without the instance the database is loaded again, and the tiles checked again.
                app.Run("deactivate");
                WriteTiles("[{\"Uri\":\"/\"}]");
                app.Run("activate tombstoned");
                app.Run("hold Alpha Demo");
                Assert.Contains("RadContextMenuItem \"unpin\" [collapsed]", app.Screen());
                // The reloaded database still lists the other games.
                Assert.Contains("\"Bravo Demo\"", app.Screen());

                app.Run("back");
                app.Run("tap settings");
                // Turns sound back on; closing must store it just as deactivation did.
                app.Run("tap sound");
                app.Run("close");
                Assert.Contains("[app closed]", app.Screen());
                Assert.Equal("true", SettingsTests.Stored("UseSound"));
            }
        }

        [Fact]
        public void ATombstonedReturnIsAFreshAppAtTheSamePages()
        {
            using (var app = new AppSession())
            {
                Environment.SetEnvironmentVariable("VNES_KEYBOARD", "true");
                app.Start();
                // The ok answers the keyboard message shown at launch, and the keyboard tab only
                // exists because VNES_KEYBOARD is set.
                foreach (string command in new[] { "answer ok", "tap settings", "tap keyboard", "deactivate" }) app.Run(command);
                Assert.Contains("[app activated, instance not preserved]", app.Run("activate tombstoned"));
                // A tombstoned return reopens the page that was showing, here the settings page.
                Assert.Contains("page /SettingsPage.xaml", app.Screen());

                // Maps button A to F in the restored app; back then reaches the main page, so the
                // page history was restored as well.
                foreach (string command in new[] { "tap a", "key F down", "key F up", "tap close" }) app.Run(command);
                app.Run("back");
                Assert.Contains("page /MainPage.xaml", app.Screen());
                app.Run("close");
                // Start with a page path opens straight on the settings page, where the key mapped
                // before close is still F.
                Assert.Contains("Button #a \"F\"", app.Start("/SettingsPage.xaml"));
            }
        }

        [Fact]
        public void AStoreWithTheOldDatabaseIsCleanedUpAndStartsAfresh()
        {
            using (var app = new AppSession())
            {
                using (var store = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    // Fills the store the way the old database left it: its file, a stray text
                    // file, both kinds of save file, and leftover temp and archive-extraction
                    // parts.
                    foreach (string folder in new[] { "sav", "temp", "archivetemp" }) store.CreateDirectory(folder);
                    foreach (string file in new[] { "nesdbv1.sdf", "old.txt", "sav/game.sav", "sav/game.sram", "temp/part.bin", "archivetemp/part.zip" })
                        using (var stream = store.CreateFile(file)) stream.WriteByte(1);
                }
                // One tile points at a game index the new database does not have, beside the main
                // tile.
                WriteTiles("[{\"Uri\":\"/\"},{\"Uri\":\"/GamePage.xaml?index=7\",\"Title\":\"Old game\"}]");

                string screen = app.Start();

                Assert.Contains("\"Alpha Demo\"", screen);
                Assert.True(AppSession.FileExists("roms/Alpha Demo.nes"));
                // Of the seeded files only the .sram save is kept; the .sav file, the temp parts,
                // the old database and the stray file are all removed.
                Assert.Equal(new[] { "game.sram" }, AppSession.Files("sav/*"));
                Assert.Empty(AppSession.Files("temp/*"));
                Assert.Empty(AppSession.Files("archivetemp/*"));
                Assert.False(AppSession.FileExists("nesdbv1.sdf") || AppSession.FileExists("old.txt"));
                // The stale game tile is gone and the main tile shows the new icon; Trim drops the
                // whitespace around the command's output.
                Assert.Equal("tile / image=/Icons/NewIconNormal.png", app.Run("tiles").Trim());
            }
        }

        [Fact]
        public void APinnedTileStartsItsGameAndTheMainMenuLeavesNoWayBack()
        {
            using (var app = new AppSession())
            {
                app.Start();
                app.Run("hold Alpha Demo");
                app.Run("tap pin");
                // Launching the tile's URI opens the game page for index 1, the pinned Alpha Demo.
                Assert.Contains("page /GamePage.xaml?index=1", app.Run("launch /GamePage.xaml?index=1"));

                app.Run("back");
                app.Run("tap main menu");
                string screen = app.Screen();
                Assert.Contains("page /MainPage.xaml", screen);
                // The first quoted text after RecentList is the most recent game, the one just
                // played.
                Assert.Equal("Alpha Demo", Regex.Match(screen, "RecentList[^\"]*\"([^\"]+)\"").Groups[1].Value);
                // Back from the main page closes the app, so the game page no longer sits below
                // it.
                app.Run("back");
                Assert.Contains("[app closed]", app.Screen());
            }
        }

        /// <summary>The start screen's tiles, as the tiles file keeps them.</summary>
        private static void WriteTiles(string json)
        {
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // CreateFile needs the folder to exist, and it replaces any earlier tiles file.
                if (!store.DirectoryExists("Shared")) store.CreateDirectory("Shared");
                using (var writer = new StreamWriter(store.CreateFile("Shared/ShellTiles.json"))) writer.Write(json);
            }
        }

        private static int Count(string text, string part)
        {
            int count = 0;
            // Searching again from at + 1 also counts overlapping matches: Count("aaa", "aa") is
            // 2.
            for (int at = text.IndexOf(part); at >= 0; at = text.IndexOf(part, at + 1)) count++;
            return count;
        }
    }
}
