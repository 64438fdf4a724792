/*
 * Plays the demo games through the game page and checks what comes out. That includes the core's
 * pad states as "[core] pad:" output lines, the ad banner lines, the thumbnails and slot files the
 * page writes, the game's database row, and Alpha Demo's frame count, read from its SRAM file.
 * Tests tap a game, run frames with touches or keys, use back to open the pause menu, and tap main
 * menu to leave, after which counts and pictures are compared. Run joins many commands' outputs,
 * so a single Pads call sees every pad line in order.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Text;
using System.Text.Json;
using Xunit;

namespace Tests.App
{
    /// <summary>
    /// Playing a game (issue 4). The core's pad and sound and the trial ads are heard through the
    /// host's output lines; a picture is seen through the thumbnails the page writes; the frames the
    /// game has run through its battery RAM, whose first four bytes count them.
    /// </summary>
    [Collection("app")]
    public class GamePageTests
    {
        /// <summary>
        /// Alpha Demo's files: Thumb is the picture written when the game is left, and SlotThumb is
        /// slot 0's picture written when saving.
        /// </summary>
        private const string Sram = "sav/Alpha Demo.sram", Slot0 = "sav/Alpha Demo[0].sav";
        private const string Thumb = "thumb/Alpha Demo[thumb].png", SlotThumb = "thumb/Alpha Demo[0][thumb].png";

        [Fact]
        public void PlayingCountsTheGameAndTheCoreSeesTouchesInEachOrientation()
        {
            using (var app = new AppSession())
            {
                app.Start();
                string opened = app.Run("tap Alpha Demo") + app.Screen();
                Assert.Contains("page /GamePage.xaml?index=1 ", opened);
                // The trial app shows a banner across the top in portrait.
                Assert.Contains("[ad] banner at 0,0 480x80", opened);

                string portrait = Run(app, "frames 120", "touch 150 570", "frames 2", "release", "frames 2", "touch 430 650", "frames 2", "release",
                    "touch 340 650", "touch 200 770", "frames 2", "release", "frames 2");
                // Pad states appear only when frames run. The release between A and the two-finger
                // touch therefore leaves no "none", and holding 340 650 and 200 770 together gives
                // "B, Select".
                Assert.Equal(new[] { "Up, Right", "none", "A", "B, Select", "none" }, Pads(portrait));

                string turned = app.Run("rotate landscape") + app.Screen();
                // Rotating removes the banner and places it again at 160,0 for landscape.
                Assert.Contains("[ad] banners removed", turned);
                Assert.Contains("[ad] banner at 160,0 480x80", turned);
                Assert.Contains("(GamePage, LandscapeLeft)", turned);
                // The same kind of touches map to different buttons in landscape.
                string landscape = Run(app, "touch 760 420", "frames 2", "release", "touch 90 290", "frames 2", "release", "frames 2");
                Assert.Equal(new[] { "A", "Up", "none" }, Pads(landscape));
                Assert.Contains("Button #resumeButton", Run(app, "back", "screen"));

                string main = Run(app, "rotate portrait", "tap main menu", "screen");
                Assert.Contains("[ad] banner at 0,0 480x80", main);
                Assert.Contains("page /MainPage.xaml", main);
                string recent = main.Substring(main.IndexOf("#recentList"));
                // The game just played comes before Charlie Demo in the recent list.
                Assert.True(recent.IndexOf("Alpha Demo") < recent.IndexOf("Charlie Demo"), recent);
                JsonElement game = Game("Alpha Demo");
                Assert.Equal(1, game.GetProperty("PlayCount").GetInt32());
                // LastPlayed must fall within two minutes of now.
                Assert.True(DateTime.Now - game.GetProperty("LastPlayed").GetDateTime() < TimeSpan.FromMinutes(2));
            }
        }

        [Fact]
        public void KeyboardPlayFollowsTheStoredKeyMap()
        {
            using (var app = new AppSession())
            {
                // Set after the session constructor, which clears it, and before Start. Start then
                // raises a prompt that is answered first.
                Environment.SetEnvironmentVariable("VNES_KEYBOARD", "true");
                app.Start();
                string output = Run(app, "answer ok", "tap Alpha Demo", "frames 2",
                    "key Up down", "frames 2", "key Z down", "frames 2", "key Up up", "key Z up",
                    "key X down", "frames 2", "key X up", "key Enter down", "frames 2", "key Enter up",
                    "key LeftControl down", "frames 2", "key LeftControl up", "key Left down", "frames 2", "key Left up",
                    "touch 430 650", "frames 2");
                // Keys map to the pad, so Z held with Up gives "A, Up". The final portrait touch
                // on the A spot reports "none", because touches don't press buttons when a
                // keyboard is used.
                Assert.Equal(new[] { "Up", "A, Up", "B", "Start", "Select", "Left", "none" }, Pads(output));
            }
        }

        [Fact]
        public void TheSlotSavesAndLoadsFromMemoryAndFromItsFile()
        {
            using (var app = new AppSession())
            {
                app.Start();
                string menu = Run(app, "tap Alpha Demo", "frames 60", "back", "screen");
                Assert.Contains("Button #saveButton \"save\"", menu);
                Run(app, "tap save", "frames 2");
                // Saving writes the slot file and its picture.
                Assert.True(AppSession.FileExists(Slot0) && AppSession.FileExists(SlotThumb));

                // The picture scrolls with Right held; loading brings back the saved one and its frame count.
                Run(app, "touch 160 630", "frames 40", "release", "frames 2", "back", "tap load", "frames 20", "back", "tap main menu");
                // The picture left behind matches the slot's, so loading undid the scroll.
                Assert.Equal(AppSession.Read(SlotThumb), AppSession.Read(Thumb));
                // The slot kept the count from when it was saved, 60, so 20 more frames after
                // loading give 80.
                Assert.Equal(80u, Frames());
                Assert.Equal(JsonValueKind.String, Slot(0).GetProperty("LastSaved").ValueKind);

                // A new game page reads the slot from its file.
                Run(app, "tap Alpha Demo", "frames 30", "back", "tap load", "frames 10", "back", "tap main menu");
                // The slot file's 60 plus the 10 frames after loading gives 70.
                Assert.Equal(70u, Frames());
            }
        }

        [Fact]
        public void ResetAsksAndRestartsTheGameOnYesOnly()
        {
            using (var app = new AppSession())
            {
                app.Start();
                Run(app, "tap Alpha Demo", "frames 20", "back", "tap main menu");
                // A reference picture taken after 20 frames from a fresh start with no input.
                byte[] start = AppSession.Read(Thumb);

                string asked = Run(app, "tap Alpha Demo", "touch 160 630", "frames 20", "release", "frames 2", "back", "tap reset");
                Assert.Contains("prompt Guide \"Reset\": Are you sure? [yes | no]", asked + app.Screen());
                // No keeps the game running in the pause menu, and the scrolled picture is left
                // behind.
                string no = Run(app, "answer no", "screen");
                Assert.Contains("Button #resumeButton", no);
                Run(app, "tap main menu");
                Assert.NotEqual(start, AppSession.Read(Thumb));

                Run(app, "tap Alpha Demo", "touch 160 630", "frames 20", "release", "frames 2", "back", "tap reset");
                string yes = Run(app, "answer yes", "screen");
                // Yes closes the pause menu and restarts the game, so the picture matches the
                // unscrolled reference again.
                Assert.DoesNotContain("Button #resumeButton", yes);
                Run(app, "frames 4", "back", "tap main menu");
                Assert.Equal(start, AppSession.Read(Thumb));
            }
        }

        [Fact]
        public void TheSoundToggleOnAFirstGenerationPhoneSetsTheFrameskip()
        {
            using (var app = new AppSession())
            {
                // Set after the session constructor clears it. Start then asks a question,
                // answered "first".
                Environment.SetEnvironmentVariable("VNES_DEVICE_NAME", "Prototype 1");
                app.Start();
                string menu = Run(app, "answer first", "tap Alpha Demo", "back", "screen");
                // Sound starts off on this device.
                Assert.Contains("CheckBox #soundButton \"sound\" [off]", menu);

                // Frameskip 4 at 50 Hz: 5 frames every 6 of the display's; without sound 3 every 3.
                Assert.Contains("[core] sound on at 50 Hz", app.Run("tap sound"));
                Run(app, "tap resume", "frames 120", "back");
                Assert.Contains("[core] sound off", app.Run("tap sound"));
                Run(app, "tap resume", "frames 120", "back", "tap main menu");
                // With sound, 120 display frames run 100 game frames, at 5 of every 6; without
                // sound all 120 run. That gives 220.
                Assert.Equal(220u, Frames());
            }
        }

        [Fact]
        public void LeavingKeepsThumbnailsBatteryRamAndTheSlotAndTheNextPlayGoesOn()
        {
            using (var app = new AppSession())
            {
                app.Start();
                Assert.False(Game("Alpha Demo").GetProperty("HasThumbnail").GetBoolean());
                string left = Run(app, "hold Alpha Demo", "tap details", "tap 2", "tap play", "frames 30", "back", "tap main menu", "screen");
                // Leaving returns to the details page where the game was started.
                Assert.Contains("page /DetailsPage.xaml?index=1", left);
                Assert.True(AppSession.FileExists(Thumb) && AppSession.FileExists("thumb/Alpha Demo[smallthumb].png"));
                // Leaving writes both thumbnails and records that the game has one.
                Assert.True(Game("Alpha Demo").GetProperty("HasThumbnail").GetBoolean());
                Assert.Equal(2, Game("Alpha Demo").GetProperty("CurrentSavestate").GetInt32());
                Assert.Equal(31u, Frames()); // one frame runs before the (empty) slot 2 is loaded

                Run(app, "launch /MainPage.xaml", "tap Alpha Demo", "frames 20", "back", "tap main menu");
                // The next play from the main page continues from the SRAM count: 31 plus 20 gives
                // 51.
                Assert.Equal(51u, Frames());
            }
        }

        [Fact]
        public void ABrokenRomOrAnUnknownGameShowsWhyAndBothGoBack()
        {
            using (var app = new AppSession())
            {
                app.Start();
                // Bravo's rom is replaced by text, so loading it fails with an error prompt, no
                // ads and no SRAM file. Afterwards Alpha Demo still plays.
                Write("roms/Bravo Demo.nes", Encoding.ASCII.GetBytes("not a nes file at all"));
                string broken = Run(app, "tap Bravo Demo", "screen");
                Assert.Contains("\"Error\": Unable to load game. [Ok]", broken);
                Assert.DoesNotContain("[ad]", broken);
                string left = Run(app, "answer Ok", "screen");
                Assert.DoesNotContain("[exception", left);
                Assert.Contains("page /MainPage.xaml", left);
                Assert.False(AppSession.FileExists("sav/Bravo Demo.sram"));
                Assert.Equal(new[] { "A" }, Pads(Run(app, "tap Alpha Demo", "touch 430 650", "frames 2")));

                // No game has index 99, so the page reports it and returns to the main page.
                string unknown = app.Run("launch /GamePage.xaml?index=99");
                Assert.Contains("\"Load error\": Unable to find the game in the local database. [Ok]", unknown);
                Assert.Contains("page /MainPage.xaml", Run(app, "answer Ok", "screen"));
            }
        }

        [Fact]
        public void StartingWithASlotLoadsIt()
        {
            using (var app = new AppSession())
            {
                app.Start();
                Run(app, "tap Alpha Demo", "frames 60", "back", "tap save", "frames 2", "touch 160 630", "frames 40", "release", "frames 2", "back", "tap main menu");
                // Saving at 60 and then scrolling for 40 frames leaves a picture unlike the
                // slot's.
                Assert.NotEqual(AppSession.Read(SlotThumb), AppSession.Read(Thumb));

                // savestate=0 in the URI loads slot 0 at start, so 60 plus 20 gives 80 and the
                // picture matches the slot's.
                Assert.Contains("page /GamePage.xaml?index=1&savestate=0", app.Run("launch /GamePage.xaml?index=1&savestate=0"));
                Run(app, "frames 20", "back", "tap main menu");
                Assert.Equal(AppSession.Read(SlotThumb), AppSession.Read(Thumb));
                Assert.Equal(80u, Frames());
            }
        }

        [Fact]
        public void AnEmptySlotChangesNothingAndABrokenSlotFileIsReported()
        {
            using (var app = new AppSession())
            {
                app.Start();
                string empty = Run(app, "tap Alpha Demo", "frames 30", "back", "tap load", "frames 10", "back", "tap main menu");
                // Loading an empty slot raises no prompt, and the count runs on: 30 plus 10 gives
                // 40.
                Assert.DoesNotContain("prompt", empty);
                Assert.Equal(40u, Frames());

                // Three bytes can't be loaded as a state.
                Write(Slot0, new byte[] { 1, 2, 3 });
                string broken = Run(app, "tap Alpha Demo", "frames 10", "back", "tap load", "screen");
                Assert.Contains("\"Save state\": Unable to load save state [Ok]", broken);
                Run(app, "answer Ok", "frames 10", "back", "tap main menu");
                // The failed load changed nothing: 40, then 10 frames before the load and 10
                // after, gives 60.
                Assert.Equal(60u, Frames());
            }
        }

        [Fact]
        public void ABoughtAppHasThePaidLayoutsAndNoAds()
        {
            using (var trial = new AppSession())
            {
                trial.Start();
                string free = Run(trial, "tap Alpha Demo", "touch 430 580", "frames 2", "release", "touch 270 770", "frames 2");
                // In the trial layout the same two touches report only Start.
                Assert.Equal(new[] { "Start" }, Pads(free));
            }
            using (var bought = new AppSession(trial: false))
            {
                bought.Start();
                string paid = Run(bought, "tap Alpha Demo", "touch 430 580", "frames 2", "release", "touch 270 770", "frames 2", "rotate landscape");
                // In the paid layout the first touch gives A and the second gives none, and no ad
                // line appears, even after rotating.
                Assert.Equal(new[] { "A", "none" }, Pads(paid));
                Assert.DoesNotContain("[ad]", paid);
            }
        }

        private static string Run(AppSession app, params string[] commands)
        {
            return string.Concat(commands.Select(c => app.Run(c)));
        }

        /// <summary>The pad states the core reported, in order.</summary>
        private static string[] Pads(string output)
        {
            // Keeps lines that start with the 12-character "[core] pad: " prefix, drops that
            // prefix and trims any CR. For example, "[core] pad: Up, Right\r" gives "Up, Right".
            return output.Split('\n').Where(l => l.StartsWith("[core] pad: ")).Select(l => l.Substring(12).Trim()).ToArray();
        }

        /// <summary>Frames the game has run, as its battery RAM counts them.</summary>
        private static uint Frames() { return BitConverter.ToUInt32(AppSession.Read(Sram), 0); }

        private static JsonElement Rows(string table)
        {
            // Parses the database again on every call, so each read sees the latest save.
            return JsonDocument.Parse(AppSession.Read("nesdbv2.sdf")).RootElement.GetProperty(table).GetProperty("rows");
        }

        private static JsonElement Game(string name)
        {
            // Throws when no row matches, which fails the test.
            return Rows("NesEntry").EnumerateArray().First(r => r.GetProperty("ShortName").GetString() == name);
        }

        private static JsonElement Slot(int slot)
        {
            // Looks only at game index 1, Alpha Demo.
            return Rows("SaveState").EnumerateArray().First(r => r.GetProperty("GameIndex").GetInt32() == 1 && r.GetProperty("Slot").GetInt32() == slot);
        }

        private static void Write(string path, byte[] bytes)
        {
            // FileMode.Create replaces any existing file, which is how the tests break a rom or a
            // slot file.
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            using (var stream = store.OpenFile(path, FileMode.Create, FileAccess.Write))
                stream.Write(bytes, 0, bytes.Length);
        }
    }
}
