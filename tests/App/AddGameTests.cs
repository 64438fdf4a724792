using System;
using System.IO;
using System.IO.Compression;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Text;
using System.Threading;
using Tests.Libraries;
using Xunit;

namespace Tests.App
{
    /// <summary>Adding games from the web and the cloud drive, backing up and restoring save states.</summary>
    [Collection("app")]
    public class AddGameTests
    {
        /// <summary>
        /// The app accepts these bytes as a game: Zeta Quest.nes built from them is listed OK,
        /// while Broken.nes holding plain text is an invalid file. Zip stores them for any entry
        /// whose text is null, and the web and drive tests serve them as single .nes files.
        /// </summary>
        private static readonly byte[] Rom = Encoding.ASCII.GetBytes("NES\u001a\u0001\u0001 a small rom");

        /// <summary>A fresh folder as the cloud drive (VNES_CLOUD_DIR), removed again at the end.</summary>
        private sealed class Drive : IDisposable
        {
            /// <summary>
            /// A new GUID per Drive gives each test its own folder, so nothing left from another
            /// run can show up in a listing.
            /// </summary>
            public readonly string Root = Path.Combine(Path.GetTempPath(), "vnes-cloud-test-" + Guid.NewGuid().ToString("N"));

            public Drive()
            {
                Directory.CreateDirectory(Root);
                // Process-wide, so the app under test finds this folder. The collection keeps two
                // tests from setting it at once.
                Environment.SetEnvironmentVariable("VNES_CLOUD_DIR", Root);
            }

            /// <summary>
            /// Joins a relative path such as "games/more" onto Root, so tests can build the drive's
            /// layout and read the app's uploads.
            /// </summary>
            public string this[string path] { get { return Path.Combine(Root, path); } }

            public void Dispose()
            {
                // The variable is cleared first, so a later session without a Drive sees no cloud
                // folder. The recursive delete also removes whatever the app uploaded.
                Environment.SetEnvironmentVariable("VNES_CLOUD_DIR", null);
                Directory.Delete(Root, true);
            }
        }

        /// <summary>
        /// Builds an in-memory zip from name and text pairs, and a null text stores Rom instead.
        /// For example ("a.nes", null, "b.txt", "hi") gives two entries: the first holds Rom and
        /// the second the two ASCII bytes of "hi". The arguments must come in pairs.
        /// </summary>
        private static byte[] Zip(params string[] namesAndTexts)
        {
            using (var memory = new MemoryStream())
            {
                // The archive is disposed at the end of this using, before ToArray, because the
                // zip's central directory is written only on dispose. ToArray still works on the
                // MemoryStream after the archive has closed it.
                using (var zip = new ZipArchive(memory, ZipArchiveMode.Create))
                    for (int i = 0; i < namesAndTexts.Length; i += 2)
                    {
                        byte[] bytes = namesAndTexts[i + 1] == null ? Rom : Encoding.ASCII.GetBytes(namesAndTexts[i + 1]);
                        // Each entry stream is closed before the next entry is created, since an
                        // archive in Create mode allows only one open entry.
                        using (var entry = zip.CreateEntry(namesAndTexts[i]).Open()) entry.Write(bytes, 0, bytes.Length);
                    }
                return memory.ToArray();
            }
        }

        /// <summary>A .nes, an invalid file and a duplicate of a demo game.</summary>
        private static readonly byte[] Pack = Zip("Zeta Quest.nes", null, "Broken.nes", "not a rom", "Alpha Demo.nes", null);

        /// <summary>
        /// Writes text at path in the app's isolated store, as though the app had saved it there.
        /// CreateFile replaces any file already at that path.
        /// </summary>
        private static void Put(string path, string text)
        {
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            using (var writer = new StreamWriter(store.CreateFile(path))) writer.Write(text);
        }

        /// <summary>Shows the screen again until it holds <paramref name="text"/> (a download ends on another thread).</summary>
        private static string ScreenWith(AppSession app, string text)
        {
            // Polls up to 50 times at 100 ms, about five seconds. It returns the last screen
            // whether or not the text showed up, so on a timeout the caller's Assert.Contains
            // prints what was there.
            string screen = app.Screen();
            for (int i = 0; i < 50 && !screen.Contains(text); i++)
            {
                Thread.Sleep(100);
                screen = app.Screen();
            }
            return screen;
        }

        /// <summary>
        /// Leaves the app on the cloud storage page. Tests create their Drive before calling this,
        /// because that page lists the drive at once.
        /// </summary>
        private static void SignIn(AppSession app)
        {
            app.Start();
            app.Run("tap add game");
            // Both the command's output and the following screen are searched for the page change.
            Assert.Contains("page /CloudStoragePage.xaml", app.Run("tap Sign in") + app.Screen());
        }

        [Fact]
        public void AddingFromTheWebAddsANesAndEachGameOfAnArchive()
        {
            // Holds back the rest of the single-game download, so the test can inspect the busy
            // screen and try to leave partway through.
            var release = new ManualResetEventSlim();
            using (var server = new RomDownloaderTests.LocalServer(c =>
            {
                // Only /pack.zip is answered in full. Every other path, here /Space_Game.nes, gets
                // the stalled answer.
                if (c.Request.Url.AbsolutePath == "/pack.zip") RomDownloaderTests.Answer(c, 200, Pack);
                else
                {
                    // The answer starts at once and its body waits, so the download is under way.
                    c.Response.ContentLength64 = Rom.Length;
                    c.Response.OutputStream.Write(Rom, 0, 1);
                    c.Response.OutputStream.Flush();
                    // The 20 second limit keeps the server thread from hanging forever if the test
                    // fails before calling Set.
                    release.Wait(20000);
                    c.Response.OutputStream.Write(Rom, 1, Rom.Length - 1);
                    c.Response.Close();
                }
            }))
            using (var app = new AppSession())
            {
                app.Start();
                app.Run("tap add game");
                // Typed without a scheme; the later pack download uses server.Url, which gives a
                // full address.
                app.Run("type urlTextBox 127.0.0.1:" + server.Port + "/Space_Game.nes");
                app.Run("tap download");

                string busy = app.Screen();
                // While downloading, the busy indicator runs and the content panel takes no input.
                Assert.Contains("RadBusyIndicator #busyIndicator \"downloading...\" [running]" + Environment.NewLine, busy);
                Assert.Contains("StackPanel #ContentPanel [no input]", busy);
                // Back is refused during a download: the page stays on AddGamePage and a wait
                // prompt is shown.
                string refused = app.Run("back") + app.Screen();
                Assert.Contains("page /AddGamePage.xaml", refused);
                Assert.Contains("Please wait while the current operation completes.", refused);
                // The refusal prompt is dismissed before the download is released, so the result
                // dialog is the next prompt on screen.
                app.Run("answer ok");
                release.Set();
                // The wait is keyed on the dialog title, and the game's file name is then checked
                // in its message.
                Assert.Contains("Space_Game.nes was added successfully.", ScreenWith(app, "Game added"));
                Assert.True(AppSession.FileExists("roms/Space_Game.nes"));
                app.Run("answer ok");

                app.Run("type urlTextBox " + server.Url("/pack.zip"));
                app.Run("tap download");
                string viewer = app.Screen();
                // The indentation matches the host's screen dump, where each entry's name is
                // followed on the next line by its status. Zeta Quest is OK, the text entry is
                // invalid, and Alpha Demo already exists among the demos.
                Assert.Contains("TextBlock \"Zeta Quest.nes\"" + Environment.NewLine + "              TextBlock \"OK\"", viewer);
                Assert.Contains("TextBlock \"Broken.nes\"" + Environment.NewLine + "              TextBlock \"Invalid file\"", viewer);
                Assert.Contains("TextBlock \"Alpha Demo.nes\"" + Environment.NewLine + "              TextBlock \"Duplicate file\"", viewer);
                // Five roms: the three demos plus Space_Game and Zeta Quest. Neither the invalid
                // entry nor the duplicate is written.
                Assert.Equal(new[] { "Alpha Demo.nes", "Bravo Demo.nes", "Charlie Demo.nes", "Space_Game.nes", "Zeta Quest.nes" }, AppSession.Files("roms/*").OrderBy(f => f));
                // The archive's working files are gone once the viewer shows.
                Assert.Empty(AppSession.Files("temp/*"));
                app.Run("tap close");

                // Main page buttons show game names without the .nes extension.
                string main = app.Run("back") + app.Screen();
                Assert.Contains("Button \"Space_Game\"", main);
                Assert.Contains("Button \"Zeta Quest\"", main);
                Assert.DoesNotContain("Broken", main);
            }
        }

        [Fact]
        public void AnEmptyAFailedOrAGamelessDownloadSaysSo()
        {
            // Only /notes.txt is found, and it holds "hello", which contains no game. Every other
            // path gets a 404.
            using (var server = new RomDownloaderTests.LocalServer(c =>
                RomDownloaderTests.Answer(c, c.Request.Url.AbsolutePath == "/notes.txt" ? 200 : 404, Encoding.ASCII.GetBytes("hello"))))
            using (var app = new AppSession())
            {
                app.Start();
                app.Run("tap add game");
                // Each case pairs the text typed into the box with the message expected for it.
                string[][] cases =
                {
                    new[] { "", "Can't download an empty url :/" },
                    new[] { server.Url("/missing.nes"), "Unable to download file :(" },
                    new[] { server.Url("/notes.txt"), "No files were found :(" },
                };
                // After each case's dialog is answered, no prompt is left, so the next case starts
                // clean.
                foreach (string[] c in cases)
                {
                    app.Run("type urlTextBox " + c[0]);
                    app.Run("tap download");
                    Assert.Contains(c[1], ScreenWith(app, c[1]));
                    app.Run("answer ok");
                    Assert.DoesNotContain("prompt", app.Screen());
                }
                // Only the three demo roms remain, because none of the failed downloads wrote a
                // rom.
                Assert.Equal(3, AppSession.Files("roms/*").Length);
            }
        }

        [Fact]
        public void TheCloudDriveIsBrowsedAndItsGamesAdded()
        {
            using (var drive = new Drive())
            using (var app = new AppSession())
            {
                // The drive holds games/Space_Game.nes and, one level down, Pack and a 7z fixture
                // that should yield Test Game.nes.
                Directory.CreateDirectory(drive["games/more"]);
                File.WriteAllBytes(drive["games/Space_Game.nes"], Rom);
                File.WriteAllBytes(drive["games/more/pack.zip"], Pack);
                File.WriteAllBytes(drive["games/more/game.7z"], Store.Fixture("game.7z"));
                app.Start();
                app.Run("tap add game");
                // Browsing is disabled until the user signs in.
                Assert.Contains("Button #browseSkydrive \"browse\" [disabled]", app.Screen());

                SignIn(app);
                string root = app.Screen();
                Assert.Contains("Button \"games\"", root);
                // The root listing has no [..] entry for going up.
                Assert.DoesNotContain("[..]", root);
                string games = app.Run("tap games") + app.Screen();
                Assert.Contains("Button \"[..]\"", games);
                Assert.Contains("Button \"more\"", games);
                // A file added after the folder was listed stays hidden until refresh lists the
                // folder again.
                File.WriteAllBytes(drive["games/New.nes"], Rom);
                Assert.DoesNotContain("New.nes", app.Screen());
                Assert.Contains("Button \"New.nes\"", app.Run("tap refresh") + app.Screen());

                // A .nes is added straight away, a .zip opens the entry viewer, and a .7z adds the
                // game inside it.
                app.Run("tap Space_Game.nes");
                Assert.Contains("Space_Game.nes was added successfully.", app.Screen());
                app.Run("answer ok");
                app.Run("tap more");
                app.Run("tap pack.zip");
                // Pack's Alpha Demo is a duplicate, while its Zeta Quest is added, as the main
                // page shows later.
                Assert.Contains("TextBlock \"Duplicate file\"", app.Screen());
                app.Run("tap close");
                app.Run("tap game.7z");
                Assert.Contains("Test Game.nes was added successfully.", app.Screen());
                app.Run("answer ok");
                // Each [..] goes up one level: the first returns to games, which lists more, and
                // the second returns to the root, which has no [..].
                Assert.Contains("Button \"more\"", app.Run("tap [..]") + app.Screen());
                app.Run("tap [..]");
                Assert.DoesNotContain("[..]", app.Screen());

                // Once signed in, the add game page offers Sign out.
                string back = app.Run("back") + app.Screen();
                Assert.Contains("SignInButton \"Sign out\"", back);
                // The newline right after the label means no state tag such as [disabled] follows,
                // so browse and backup are now enabled.
                Assert.Contains("Button #browseSkydrive \"browse\"" + Environment.NewLine, back);
                Assert.Contains("Button #backupStates \"backup\"" + Environment.NewLine, back);
                string main = app.Run("back") + app.Screen();
                Assert.Contains("Button \"Space_Game\"", main);
                Assert.Contains("Button \"Zeta Quest\"", main);
                Assert.Contains("Button \"Test Game\"", main);
            }
        }

        [Fact]
        public void AFolderOrFileGoneFromTheDriveSaysSo()
        {
            using (var drive = new Drive())
            using (var app = new AppSession())
            {
                Directory.CreateDirectory(drive["games"]);
                File.WriteAllBytes(drive["games/Space_Game.nes"], Rom);
                SignIn(app);
                app.Run("tap games");
                // The file is removed after the folder was listed, so the tap fails while
                // downloading.
                File.Delete(drive["games/Space_Game.nes"]);
                app.Run("tap Space_Game.nes");
                Assert.Contains("Unable to download file, check your data connection.", app.Screen());
                app.Run("answer ok");

                // A plain Directory.Delete works here because games is now empty.
                Directory.Delete(drive["games"]);
                app.Run("tap refresh");
                // Refreshing a folder that no longer exists reports it as not found, and [..]
                // still leads back to the root listing.
                Assert.Contains("was not found.", app.Screen());
                app.Run("answer ok");
                Assert.Contains("Button \"games\"", app.Run("tap [..]") + app.Screen());
                Assert.False(AppSession.FileExists("roms/Space_Game.nes"));
            }
        }

        [Fact]
        public void BackupUploadsTheSaveStatesAndThumbnails()
        {
            using (var drive = new Drive())
            using (var app = new AppSession())
            {
                SignIn(app);
                // Back returns to the add game page, where the backup button is.
                app.Run("back");
                // One save state and its thumbnail are the files the backup should collect.
                Put("sav/Alpha Demo.nes[0].sav", "state zero");
                Put("thumb/Alpha Demo.nes[0].png", "picture");

                app.Run("tap backup");
                Assert.Contains("Are you sure you want to backup your current save states to SkyDrive?", app.Screen());
                app.Run("answer ok");

                // Assert.Single requires exactly one upload in the drive root.
                string name = Path.GetFileName(Assert.Single(Directory.GetFiles(drive.Root)));
                // Only the name's shape is checked: "vNES-", three dot-separated pairs of digits,
                // an underscore, two more pairs, then "[s][t]" and ".zip.txt".
                Assert.Matches(@"^vNES-\d\d\.\d\d\.\d\d_\d\d\.\d\d\[s\]\[t\]\.zip\.txt$", name);
                Assert.Contains("prompt RadMessageBox \"Backup complete\": " + name + " was uploaded", app.Screen());
                // Despite the .txt ending, the upload is a zip, with each entry stored under its
                // path in the isolated store.
                using (var zip = ZipFile.OpenRead(drive[name]))
                    Assert.Equal(new[] { "sav/Alpha Demo.nes[0].sav", "thumb/Alpha Demo.nes[0].png" }, zip.Entries.Select(e => e.FullName).OrderBy(n => n));
            }
        }

        [Fact]
        public void RestorePutsTheSaveStatesBack()
        {
            using (var drive = new Drive())
            using (var app = new AppSession())
            {
                // The first backup is a valid archive, and the second is plain text under a
                // backup-style name.
                File.WriteAllBytes(drive["vNES-01.02.26_10.00[s][t].zip.txt"],
                    Zip("sav/Alpha Demo.nes[0].sav", "state zero", "thumb/Alpha Demo.nes[0].png", "picture"));
                File.WriteAllText(drive["vNES-02.02.26_10.00[s].zip.txt"], "not an archive");
                SignIn(app);
                // A newer local state, which a successful restore must overwrite.
                Put("sav/Alpha Demo.nes[0].sav", "newer state");

                // Tapping a backup in the cloud listing asks before restoring.
                app.Run("tap vNES-01.02.26_10.00[s][t].zip.txt");
                Assert.Contains("Are you sure you want to restore your save states from this backup?", app.Screen());
                app.Run("answer ok");

                Assert.Contains("Successfully restored your save states.", app.Screen());
                Assert.Equal("state zero", Encoding.ASCII.GetString(AppSession.Read("sav/Alpha Demo.nes[0].sav")));
                Assert.Equal("picture", Encoding.ASCII.GetString(AppSession.Read("thumb/Alpha Demo.nes[0].png")));
                app.Run("answer ok");

                // The text file fails to restore and is reported.
                app.Run("tap vNES-02.02.26_10.00[s].zip.txt");
                app.Run("answer ok");
                Assert.Contains("Unable to restore the save states from this backup.", app.Screen());
            }
        }

        [Fact]
        public void BackupAndRestoreStopWhenCancelledOrWithNothingToDo()
        {
            using (var drive = new Drive())
            using (var app = new AppSession())
            {
                // The archive holds an older state than the one written locally afterwards.
                string backup = drive["vNES-01.02.26_10.00[s].zip.txt"];
                File.WriteAllBytes(backup, Zip("sav/Alpha Demo.nes[0].sav", "old state"));
                SignIn(app);
                Put("sav/Alpha Demo.nes[0].sav", "newer state");
                app.Run("tap vNES-01.02.26_10.00[s].zip.txt");
                // Cancelling the restore changes nothing.
                app.Run("answer cancel");
                File.Delete(backup);
                // The backup is still listed but already deleted, so confirming fails at the
                // download step.
                app.Run("tap vNES-01.02.26_10.00[s].zip.txt");
                app.Run("answer ok");
                Assert.Contains("Unable to download save state archive :(", app.Screen());
                app.Run("answer ok");
                // The newer local state survives both the cancelled restore and the failed one.
                Assert.Equal("newer state", Encoding.ASCII.GetString(AppSession.Read("sav/Alpha Demo.nes[0].sav")));

                app.Run("back");
                app.Run("tap backup");
                // A cancelled backup uploads nothing.
                app.Run("answer cancel");
                Assert.Empty(Directory.GetFiles(drive.Root));
                // With its only save state deleted, the store has nothing left to compress.
                using (var store = IsolatedStorageFile.GetUserStoreForApplication()) store.DeleteFile("sav/Alpha Demo.nes[0].sav");
                app.Run("tap backup");
                app.Run("answer ok");
                Assert.Contains("Unable to compress the save states, might be none.", app.Screen());
                Assert.Empty(Directory.GetFiles(drive.Root));

                // Thumbnails alone are still backed up.
                app.Run("answer ok");
                // Only a thumbnail is in the store this time.
                Put("thumb/Alpha Demo.nes[0].png", "picture");
                app.Run("tap backup");
                app.Run("answer ok");
                // Exactly one upload, holding just the thumbnail.
                using (var zip = ZipFile.OpenRead(Assert.Single(Directory.GetFiles(drive.Root))))
                    Assert.Equal("thumb/Alpha Demo.nes[0].png", Assert.Single(zip.Entries).FullName);
            }
        }
    }
}
