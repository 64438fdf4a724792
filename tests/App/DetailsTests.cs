/*
 * Checks the game details page and the main page's context menu: save-state slots, starting a game
 * from a slot, deleting states, SRAM and games, pinning tiles, and the recent list. Tests open the
 * menu by holding a game on the main page and act through host commands. They then check both the
 * screen dump and the app's database, which the helpers read as JSON from nesdbv2.sdf, with each
 * table holding a rows array. The demos Alpha, Bravo and Charlie carry indexes 1, 2 and 3 in page
 * URIs.
 */
using System;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Text.Json.Nodes;
using Xunit;

namespace Tests.App
{
    [Collection("app")]
    public class DetailsTests
    {
        /// <summary>
        /// Each empty slot shows this placeholder image, so counting it counts the empty slots.
        /// </summary>
        private const string NoThumb = "image=/Icons/nothumb2.png";

        [Fact]
        public void HoldingAGameOpensItsDetailsAndTheFirstVisitMakesTenSlots()
        {
            using (var app = new AppSession())
            {
                app.Start();
                string screen = Details(app, "Alpha Demo");

                Assert.Contains("page /DetailsPage.xaml?index=1", screen);
                Assert.Contains("#gameNameText \"Alpha Demo\"", screen);
                Assert.Contains("#lastPlayedText \"never\"", screen);
                // The first visit creates ten empty slots.
                Assert.Equal(10, Count(screen, NoThumb));
                JsonArray slots = Slots(1);
                // The ten slot rows for game 1 are numbered 0 to 9.
                Assert.Equal(Enumerable.Range(0, 10), slots.Select(s => (int)s["Slot"]));
                // Slot paths are built from the short name without .nes, with the slot number in
                // brackets.
                Assert.Equal("sav/Alpha Demo[4].sav thumb/Alpha Demo[4][thumb].png", (string)slots[4]["Path"] + " " + (string)slots[4]["ThumbnailPath"]);
                // The flag is stored with the game, and revisiting later still finds exactly ten
                // rows.
                Assert.True((bool)Game("Alpha Demo")["SaveStatesInitialized"]);

                app.Run("tap play");
                // Saving during play fills one slot, and leaving returns to the details page the
                // game was started from.
                SaveAndLeave(app);
                screen = app.Screen();
                Assert.Contains("page /DetailsPage.xaml?index=1", screen);
                Assert.Equal(9, Count(screen, NoThumb));

                // Relaunching the main page and reopening details shows the saved slot and a play
                // count of 1.
                app.Run("launch /MainPage.xaml");
                screen = Details(app, "Alpha Demo");
                Assert.Equal(9, Count(screen, NoThumb));
                Assert.Contains("#playCountText \"1\"", screen);
                Assert.Equal(10, Slots(1).Count);
            }
        }

        [Fact]
        public void PlayAndLoadAndPlayStartTheSelectedSlotAndRecordIt()
        {
            using (var app = new AppSession())
            {
                app.Start();
                Details(app, "Alpha Demo");
                app.Run("tap 3");
                // The selected slot goes into the game page URI and is stored as the game's
                // CurrentSavestate.
                Assert.Contains("page /GamePage.xaml?index=1&savestate=3", Tapped(app, "play"));
                Assert.Equal(3, (int)Game("Alpha Demo")["CurrentSavestate"]);

                app.Run("launch /MainPage.xaml");
                Details(app, "Bravo Demo");
                app.Run("tap 5");
                Assert.Contains("page /GamePage.xaml?index=2&savestate=5", Tapped(app, "load and play"));
                Assert.Equal(5, (int)Game("Bravo Demo")["CurrentSavestate"]);

                app.Run("launch /MainPage.xaml");
                string screen = Details(app, "Alpha Demo");
                // Alpha's details select slot 3 again. CR characters are removed so the
                // newline-joined expectation matches, and the indentation follows the host's dump.
                Assert.Contains("ListBoxItem [selected]\n          StackPanel\n            TextBlock \"3\"", screen.Replace("\r", ""));
            }
        }

        [Fact]
        public void DeletingASaveStateAsksThenRemovesItsFiles()
        {
            using (var app = new AppSession())
            {
                app.Start();
                PlayAndSave(app, "Alpha Demo");
                Details(app, "Alpha Demo");

                // This deletes the selected slot, here 0, which PlayAndSave filled.
                app.Run("tap delete save state");
                Assert.Contains("\"Delete save state\": Are you sure?", app.Screen());
                app.Run("answer cancel");
                Assert.True(AppSession.FileExists("sav/Alpha Demo[0].sav"));
                // After a cancel, the file stays and only nine slots show the placeholder.
                Assert.Equal(9, Count(app.Screen(), NoThumb));

                app.Run("tap delete save state");
                app.Run("answer ok");
                Assert.False(AppSession.FileExists("sav/Alpha Demo[0].sav"));
                Assert.False(AppSession.FileExists("thumb/Alpha Demo[0][thumb].png"));
                // Confirming removes the state and its thumbnail, and the slot shows the
                // placeholder again.
                Assert.Equal(10, Count(app.Screen(), NoThumb));
            }
        }

        [Fact]
        public void PinMakesATileUnpinRemovesItAndATileGoneIsNoticedAtTheNextStart()
        {
            using (var app = new AppSession())
            {
                app.Start();
                PlayAndSave(app, "Alpha Demo");
                Details(app, "Alpha Demo");

                app.Run("tap pin");
                // The tile opens the game page, and its front image is written under
                // Shared/ShellContent.
                Assert.Contains("tile /GamePage.xaml?index=1 image=isostore:/Shared/ShellContent/Alpha Demo_tile_front.png", app.Run("tiles"));
                Assert.True(AppSession.FileExists("Shared/ShellContent/Alpha Demo_tile_front.png"));
                Assert.True((bool)Game("Alpha Demo")["IsPinned"]);
                // The app bar swaps pin for unpin to match the pinned state.
                Assert.Contains("app bar: [play] [unpin]", app.Screen());

                app.Run("tap unpin");
                Assert.DoesNotContain("index=1", app.Run("tiles"));
                Assert.Contains("app bar: [play] [pin]", app.Screen());
                Assert.False((bool)Game("Alpha Demo")["IsPinned"]);

                app.Run("tap pin");
                app.Run("launch /MainPage.xaml");
                // The newline right after "unpin" means the item carries no [collapsed] tag, so it
                // is visible.
                Assert.Contains("RadContextMenuItem \"unpin\"\n", Menu(app, "Alpha Demo"));
                app.Run("back");
                // Deleting this store file removes the tile without the app's knowledge, and the
                // next main page launch notices.
                using (var store = IsolatedStorageFile.GetUserStoreForApplication())
                    store.DeleteFile("Shared/ShellTiles.json");
                app.Run("launch /MainPage.xaml");
                Assert.Contains("RadContextMenuItem \"pin\"\n", Menu(app, "Alpha Demo"));
                Assert.False((bool)Game("Alpha Demo")["IsPinned"]);
            }
        }

        [Fact]
        public void DeletingTheSramAsksThenRemovesTheFile()
        {
            using (var app = new AppSession())
            {
                app.Start();
                PlayAndSave(app, "Alpha Demo");
                // Playing and saving writes the game's SRAM file, which the delete then targets.
                Assert.True(AppSession.FileExists("sav/Alpha Demo.sram"));
                Details(app, "Alpha Demo");

                app.Run("tap delete SRAM");
                app.Run("answer cancel");
                Assert.True(AppSession.FileExists("sav/Alpha Demo.sram"));
                app.Run("tap delete SRAM");
                app.Run("answer ok");
                Assert.False(AppSession.FileExists("sav/Alpha Demo.sram"));
                Assert.Contains("The SRAM data (internal save) was deleted.", app.Screen());
            }
        }

        [Fact]
        public void DeletingAGameFromDetailsOrTheMenuRemovesItEverywhere()
        {
            using (var app = new AppSession())
            {
                app.Start();
                PlayAndSave(app, "Alpha Demo");
                Details(app, "Alpha Demo");
                // The game is pinned first, so deleting it must also remove its tile.
                app.Run("tap pin");

                app.Run("tap delete game");
                app.Run("answer ok");
                string screen = app.Screen();
                Assert.Contains("page /MainPage.xaml", screen);
                Assert.DoesNotContain("Alpha Demo", screen);
                Assert.Null(Game("Alpha Demo"));
                Assert.DoesNotContain("index=1", app.Run("tiles"));
                // The rom, both game thumbnails, the database row and the tile all go.
                Assert.False(AppSession.FileExists("roms/Alpha Demo.nes") || AppSession.FileExists("thumb/Alpha Demo[thumb].png")
                    || AppSession.FileExists("thumb/Alpha Demo[smallthumb].png"));

                Menu(app, "Bravo Demo");
                // Deleting from the menu removes the game with no prompt to answer.
                app.Run("tap delete");
                Assert.DoesNotContain("Bravo Demo", app.Screen());
                Assert.Null(Game("Bravo Demo"));
                Assert.False(AppSession.FileExists("roms/Bravo Demo.nes"));

                app.Run("launch /MainPage.xaml");
                screen = app.Screen();
                // After a fresh load, Charlie Demo still appears twice and neither deleted game
                // comes back.
                Assert.Equal(2, Count(screen, "\"Charlie Demo\""));
                Assert.DoesNotContain("Alpha Demo", screen);
                Assert.DoesNotContain("Bravo Demo", screen);
            }
        }

        /// <summary>
        /// The menu opens only on an item and offers pin or unpin by the game's state; a game with
        /// no thumbnail is pinned with its name on the plain tile; a game played goes to the front
        /// of the recent list, which keeps every entry; cancelling a game's deletion keeps it.
        /// </summary>
        [Fact]
        public void TheMenuTheTilesAndTheRecentListFollowTheGames()
        {
            using (var app = new AppSession())
            {
                app.Start();
                // Holding the list itself, rather than a game, opens no menu window.
                app.Run("hold JumpListX");
                Assert.DoesNotContain("window:", app.Screen());

                // An unpinned game shows pin, with unpin collapsed.
                Assert.Contains("RadContextMenuItem \"unpin\" [collapsed]", Menu(app, "Bravo Demo"));
                app.Run("tap pin");
                Assert.DoesNotContain("window:", app.Screen());
                // Bravo has no thumbnail, so its tile shows the name over the plain icon.
                Assert.Contains("tile /GamePage.xaml?index=2 \"Bravo Demo\" image=Icons/IconNormalSecondaryTile2.png", app.Run("tiles"));
                Assert.Contains("RadContextMenuItem \"pin\" [collapsed]", Menu(app, "Bravo Demo"));
                app.Run("tap unpin");
                Assert.DoesNotContain("index=2", app.Run("tiles"));

                PlayAndSave(app, "Bravo Demo");
                // Playing moves a game to the front of the recent list, and the others keep their
                // order.
                Assert.Equal(new[] { "Bravo Demo", "Charlie Demo", "Alpha Demo" }, Recent(app.Screen()));
                PlayAndSave(app, "Alpha Demo");
                Assert.Equal(new[] { "Alpha Demo", "Bravo Demo", "Charlie Demo" }, Recent(app.Screen()));

                Details(app, "Charlie Demo");
                app.Run("tap delete game");
                app.Run("answer cancel");
                // Cancelling the delete keeps the app on the details page.
                Assert.Contains("page /DetailsPage.xaml?index=3", app.Screen());
                Assert.NotNull(Game("Charlie Demo"));
                Assert.True(AppSession.FileExists("roms/Charlie Demo.nes"));
            }
        }

        private static string Details(AppSession app, string game)
        {
            Menu(app, game);
            app.Run("tap details");
            return app.Screen();
        }

        /// <summary>
        /// Holds the game and returns the screen from "window:" onward, with CR characters removed.
        /// If no menu opened, IndexOf gives -1 and Substring throws, which fails the test.
        /// </summary>
        private static string Menu(AppSession app, string game)
        {
            app.Run("hold " + game);
            string screen = app.Screen().Replace("\r", "");
            return screen.Substring(screen.IndexOf("window:"));
        }

        private static string Tapped(AppSession app, string what)
        {
            app.Run("tap " + what);
            return app.Screen();
        }

        private static void PlayAndSave(AppSession app, string game)
        {
            app.Run("tap " + game);
            SaveAndLeave(app);
        }

        /// <summary>Saves in the pause menu and leaves for the main menu once the save has ended.</summary>
        private static void SaveAndLeave(AppSession app)
        {
            // Runs ten frames, opens the pause menu and saves.
            app.Run("frames 10");
            app.Run("back");
            app.Run("tap save");
            app.Run("back");
            // Tries up to 50 times, about five seconds, while the app answers that a save is still
            // running, dismissing that prompt each time. After the last try the loop simply stops.
            for (int i = 0; i < 50 && app.Run("tap main menu").Contains("Saving in progress"); i++)
            {
                app.Run("answer Ok");
                System.Threading.Thread.Sleep(100);
            }
        }

        private static string[] Recent(string screen)
        {
            // Takes the button lines after "RecentList", trims them, drops the 8-character `Button
            // "` prefix and strips the closing quote and any CR. For example, `  Button "Alpha
            // Demo"` gives `Alpha Demo`.
            return screen.Substring(screen.IndexOf("RecentList")).Split('\n')
                .Where(l => l.Contains("Button \"")).Select(l => l.Trim().Substring(8).Trim('"', '\r')).ToArray();
        }

        private static JsonNode Db()
        {
            // The database is parsed again on every call, so it reflects the app's latest write.
            return JsonNode.Parse(AppSession.Read("nesdbv2.sdf"));
        }

        private static JsonNode Game(string name)
        {
            // Returns null when no row has that ShortName, which the delete tests rely on.
            return Db()["NesEntry"]["rows"].AsArray().FirstOrDefault(r => (string)r["ShortName"] == name);
        }

        private static JsonArray Slots(int game)
        {
            // Each row is cloned because a JSON node can belong to only one parent, and adding the
            // original rows to a new array would throw.
            return new JsonArray(Db()["SaveState"]["rows"].AsArray().Where(r => (int)r["GameIndex"] == game)
                .Select(r => r.DeepClone()).ToArray());
        }

        private static int Count(string text, string part)
        {
            int count = 0;
            // The search resumes one character after each match, so overlapping matches count:
            // "aa" occurs twice in "aaa".
            for (int at = text.IndexOf(part); at >= 0; at = text.IndexOf(part, at + 1)) count++;
            return count;
        }
    }
}
