/*
 * Checks ArchiveManager's extraction of each archive format into a store folder, its detection of
 * a format by content, and how it treats unknown files and entries that would leave the folder.
 * Rom holds the expected game bytes, read once from the zip fixture with SharpZipLib, and every
 * extracted file is compared to it. Extract empties temp, stores the fixture and collects each
 * DecompressCompleted outcome. The tests read that list right after ExtractArchive returns, so
 * they expect exactly one event during the call.
 */
using System.Collections.Generic;
using System.IO;
using Eltenia.Archive;
using Xunit;

namespace Tests.Libraries
{
    public class ArchiveManagerTests
    {
        private static readonly byte[] Rom = ExtractedRom();

        private static byte[] ExtractedRom()
        {
            // SharpZipLib reads the fixture apart from ArchiveManager, so the reference bytes do
            // not depend on the code under test.
            using (var zip = new ICSharpCode.SharpZipLib.Zip.ZipFile(new MemoryStream(Store.Fixture("game.zip"))))
            using (var entry = zip.GetInputStream(zip.GetEntry("Test Game.nes")))
            using (var copy = new MemoryStream())
            {
                entry.CopyTo(copy);
                return copy.ToArray();
            }
        }

        /// <summary>Puts the fixture in the store under storeName, extracts it to temp, and gives the reported outcomes.</summary>
        private static List<bool> Extract(string fixture, string storeName)
        {
            Store.Clear("temp");
            Store.Put(storeName, Store.Fixture(fixture));
            var results = new List<bool>();
            var manager = new ArchiveManager();
            // Each completion adds its Success flag, so a run that never reports leaves the list
            // empty.
            manager.DecompressCompleted += (s, e) => results.Add(e.Success);
            manager.ExtractArchive(storeName, "temp");
            return results;
        }

        [Theory]
        [InlineData("game.zip", "game.zip")]
        [InlineData("game.7z", "game.7z")]
        [InlineData("game.rar", "game.rar")]
        [InlineData("game.tar", "game.tar")]
        [InlineData("game.nes.gz", "game.gz")]
        public void ExtractsEachFormatIntoTheFolder(string fixture, string storeName)
        {
            var results = Extract(fixture, storeName);

            Assert.Equal(new[] { true }, results);
            using (var store = Store.Open())
            {
                // The archive is deleted after a successful extraction.
                Assert.False(store.FileExists(storeName));
                string[] files = store.GetFileNames("temp/*");
                Assert.Single(files);
                Assert.Equal("Test Game.nes", files[0]);
                Assert.Equal(Rom, Store.Read("temp/" + files[0]));
            }
        }

        /// <summary>Entries in subfolders keep their folders; directory entries write nothing.</summary>
        [Theory]
        [InlineData("nested.zip", "temp/games")]
        [InlineData("nested.7z", "temp/pack/inner")]
        public void FilesInSubfoldersAreExtractedIntoTheirFolders(string fixture, string folder)
        {
            var results = Extract(fixture, fixture);

            Assert.Equal(new[] { true }, results);
            using (var store = Store.Open())
            {
                // Nothing lands at the top of temp; the file sits inside its folders.
                Assert.Empty(store.GetFileNames("temp/*"));
                Assert.Equal(Rom, Store.Read(folder + "/Test Game.nes"));
            }
        }

        [Fact]
        public void FindsTheFormatBySignatureWhenTheExtensionIsWrong()
        {
            // Tar content under a .zip name is still recognised by its signature.
            var results = Extract("game.tar", "misnamed.zip");

            Assert.Equal(new[] { true }, results);
            Assert.Equal(Rom, Store.Read("temp/Test Game.nes"));
        }

        [Fact]
        public void DeletesAFileOfNoKnownFormat()
        {
            Store.Clear("temp");
            Store.Put("notes.txt", new byte[] { 1, 2, 3, 4, 5 });
            var results = new List<bool>();
            var manager = new ArchiveManager();
            manager.DecompressCompleted += (s, e) => results.Add(e.Success);

            manager.ExtractArchive("notes.txt", "temp");

            // An unrecognised file still reports success, is deleted, and yields nothing.
            Assert.Equal(new[] { true }, results);
            using (var store = Store.Open())
            {
                Assert.False(store.FileExists("notes.txt"));
                Assert.Empty(store.GetFileNames("temp/*"));
            }
        }

        [Theory]
        [InlineData("escape.zip")]
        [InlineData("colon.zip")]
        public void AnEntryOutsideTheFolderFailsAndLeavesNothing(string fixture)
        {
            var results = Extract(fixture, "bad.zip");

            // A single false outcome; no files are left in temp, nothing is written outside it,
            // and the archive is removed even though extraction failed.
            Assert.Equal(new[] { false }, results);
            using (var store = Store.Open())
            {
                Assert.Empty(store.GetFileNames("temp/*"));
                Assert.False(store.FileExists("Evil.nes"));
                Assert.False(store.FileExists("bad.zip"));
            }
        }

        [Fact]
        public void GetArchiveTypeThrowsOnAMissingPathAndDetectsByContent()
        {
            Assert.Throws<FileNotFoundException>(() => new ArchiveManager().GetArchiveType("missing.zip"));

            Store.Put("typed.bin", Store.Fixture("game.7z"));
            // The .bin name tells nothing about the format, so the type must come from the
            // content.
            Assert.Equal(ArchiveType.SevenZip, new ArchiveManager().GetArchiveType("typed.bin"));
        }
    }
}
