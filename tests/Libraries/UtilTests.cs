/*
 * Checks small helpers from Eltenia.Util and Eltenia.Diagnostics: the device generation lookup,
 * creation of the storage folders, the frame-time average and its frame-rate conversion, extension
 * methods on bool and PageOrientation, and the static stopwatch that feeds a shared average.
 */
using System.Threading;
using Eltenia.Diagnostics;
using Eltenia.Util;
using Microsoft.Phone.Controls;
using Xunit;

namespace Tests.Libraries
{
    public class UtilTests
    {
        [Fact]
        public void DeviceGenerationMatchesListedNamesExactly()
        {
            var generation = new DeviceGeneration();

            Assert.True(generation.IsFirstGen("HTC Mozart"));
            Assert.False(generation.IsSecondGen("HTC Mozart"));
            Assert.True(generation.IsSecondGen("NOKIA Lumia 800"));
            Assert.False(generation.IsFirstGen("NOKIA Lumia 800"));
            // Matching is exact and case-sensitive, so the lower-case name is rejected. Null
            // yields false rather than throwing.
            Assert.False(generation.IsSecondGen("nokia lumia 800"));
            Assert.False(generation.IsFirstGen("Unknown Phone"));
            Assert.False(generation.IsSecondGen("Unknown Phone"));
            Assert.False(generation.IsFirstGen(null));
            Assert.False(generation.IsSecondGen(null));
        }

        [Fact]
        public void DirectoryCheckerCreatesTheFoldersAndKeepsFiles()
        {
            using (var store = Store.Open())
            {
                // The sav folder and a file in it exist before Check runs, which shows that Check
                // leaves existing content alone. Running Check twice shows it tolerates folders
                // that already exist.
                if (!store.DirectoryExists("sav")) store.CreateDirectory("sav");
            }
            Store.Put("sav/kept.sav", new byte[] { 7 });

            new DirectoryChecker().Check();
            new DirectoryChecker().Check();

            using (var store = Store.Open())
            {
                foreach (var folder in new[] { "temp", "roms", "sav", "archivetemp", "thumb" })
                    Assert.True(store.DirectoryExists(folder), folder);
            }
            Assert.Equal(new byte[] { 7 }, Store.Read("sav/kept.sav"));
        }

        [Fact]
        public void AverageTesterFollowsItsWorkedExamples()
        {
            // With a window of 120 and three samples of 12, the average is 36 / 120 = 0.3, so
            // slots never filled count as zero; the frame rate for this average is 60.
            var early = new AverageTester(120);
            for (int i = 0; i < 3; i++) early.Add(12);
            Assert.Equal(0.3, early.Average(), 6);
            Assert.Equal(60, early.ToFrameRate());

            // A window of two. The later Add calls overwrite both 24 ms samples, leaving two
            // samples of 40.
            var slow = new AverageTester(2);
            slow.Add(24);
            slow.Add(24);
            Assert.Equal(24.0, slow.Average());
            Assert.Equal(30, slow.ToFrameRate());

            // Past 32 ms the result would exceed 60 and is capped; the oldest sample is overwritten.
            slow.Add(40);
            slow.Add(40);
            Assert.Equal(60, slow.ToFrameRate());
        }

        [Fact]
        public void ExtensionsNameStatesAndShortenOrientations()
        {
            Assert.Equal("on", true.ToOnOffString());
            Assert.Equal("off", false.ToOnOffString());
            Assert.Equal(PageOrientation.Landscape, PageOrientation.LandscapeLeft.ToShort());
            Assert.Equal(PageOrientation.Landscape, PageOrientation.LandscapeRight.ToShort());
            Assert.Equal(PageOrientation.Portrait, PageOrientation.PortraitUp.ToShort());
            Assert.Equal(PageOrientation.Portrait, PageOrientation.PortraitDown.ToShort());
            Assert.Equal(PageOrientation.None, PageOrientation.None.ToShort());
        }

        [Fact]
        public void DebugStopWatchFeedsTheAverage()
        {
            double before = DebugStopWatch.AverageTimeUpdating.Average();

            DebugStopWatch.UpdateStart();
            Thread.Sleep(60);
            DebugStopWatch.UpdateEnd();

            // The bound assumes a 120-sample window, so one sample of at least 60 ms raises the
            // average by at least 60 / 120 = 0.5. Comparing with before keeps samples left by
            // other tests out of the check, and the 1e-9 margin absorbs floating-point rounding.
            Assert.True(DebugStopWatch.AverageTimeUpdating.Average() >= before + 60.0 / 120 - 1e-9);
        }
    }
}
