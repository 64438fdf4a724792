/*
 * Tests RomDownloader against a real HTTP listener on the loopback address. Each test starts a
 * LocalServer whose background thread hands every incoming request to a handler, points a
 * downloader at it, and waits through Download for the DownloadCompleted event. Results are
 * collected under a lock because the event can arrive on another thread. Status is read only after
 * ProcessQueue has run on the dispatcher given to the downloader. Success, failure and abort are
 * each checked for the error kind in the completion arguments, and success is also checked for the
 * file written to isolated storage.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Threading;
using Eltenia.Net;
using Xunit;

namespace Tests.Libraries
{
    public class RomDownloaderTests
    {
        /// <summary>A one-request-at-a-time HTTP server on 127.0.0.1 answering with the given handler.</summary>
        internal sealed class LocalServer : IDisposable
        {
            private readonly HttpListener _listener = new HttpListener();
            /// <summary>
            /// Field initialisers run before the constructor body, so Port is already chosen when
            /// the prefix is built from it.
            /// </summary>
            public readonly int Port = FreePort();

            public LocalServer(Action<HttpListenerContext> handler)
            {
                _listener.Prefixes.Add("http://127.0.0.1:" + Port + "/");
                _listener.Start();
                // Requests are served one after another on a single background thread, so a
                // handler that sleeps delays every later request. Close in Dispose makes
                // GetContext throw, and the empty catch absorbs that to end the loop. IsBackground
                // lets the process exit while the thread is still blocked.
                new Thread(() =>
                {
                    try
                    {
                        while (true)
                        {
                            var context = _listener.GetContext();
                            handler(context);
                        }
                    }
                    catch (Exception) { }
                }) { IsBackground = true }.Start();
            }

            /// <summary>
            /// Uses the same host and port as the registered prefix. Path is expected to start with
            /// a slash, as every caller passes it.
            /// </summary>
            public string Url(string path) { return "http://127.0.0.1:" + Port + path; }

            public void Dispose() { _listener.Close(); }
        }

        /// <summary>
        /// Binding to port 0 lets the OS pick a free loopback port, which is read back from
        /// LocalEndpoint. Stopping the listener releases the port so another listener can use the
        /// number, or a test can connect to it and be refused.
        /// </summary>
        private static int FreePort()
        {
            var socket = new TcpListener(IPAddress.Loopback, 0);
            socket.Start();
            int port = ((IPEndPoint)socket.LocalEndpoint).Port;
            socket.Stop();
            return port;
        }

        /// <summary>
        /// Closing the response sends it and ends the request, so the serving loop can accept the
        /// next one.
        /// </summary>
        internal static void Answer(HttpListenerContext context, int status, byte[] body)
        {
            context.Response.StatusCode = status;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        /// <summary>
        /// The handler is subscribed before Download starts, so a completion raised during the call
        /// is not missed. The method waits up to 10 s for the first completion and returns every
        /// completion seen so far; callers check that there is exactly one. The handler stays
        /// subscribed, so a later download on the same downloader also adds to this list.
        /// </summary>
        private static List<WebRequestClientEventArgs> Download(RomDownloader downloader, string url)
        {
            var results = new List<WebRequestClientEventArgs>();
            var done = new ManualResetEventSlim();
            downloader.DownloadCompleted += (s, e) => { lock (results) results.Add(e); done.Set(); };
            downloader.Download(url);
            Assert.True(done.Wait(10000));
            return results;
        }

        /// <summary>
        /// The second case has nothing after the last slash, and the test expects the downloader to
        /// fall back to temp.x.
        /// </summary>
        [Theory]
        [InlineData("/roms/Space_Game.nes", "Space_Game.nes")]
        [InlineData("/roms/", "temp.x")]
        public void DownloadsTheBodyIntoArchivetemp(string path, string fileName)
        {
            byte[] body = Encoding.ASCII.GetBytes("NES\u001a body of " + path);
            using (var server = new LocalServer(c => Answer(c, 200, body)))
            {
                var dispatcher = Dispatcher.CurrentDispatcher;
                var downloader = new RomDownloader(dispatcher);
                var statuses = new List<string>();
                downloader.PropertyChanged += (s, e) => { if (e.PropertyName == "Status") statuses.Add(downloader.Status); };

                var results = Download(downloader, server.Url(path));
                dispatcher.ProcessQueue();

                Assert.False(Assert.Single(results).Error);
                Assert.Equal(fileName, downloader.FileName);
                // The saved path is the archivetemp folder and FileName joined by a forward slash,
                // e.g. archivetemp/Space_Game.nes.
                Assert.Equal("archivetemp/" + downloader.FileName, downloader.FullName);
                Assert.Equal(body, Store.Read(downloader.FullName));
                Assert.Contains("Status: Starting the download.", statuses);
                Assert.Equal("Download completed", downloader.Status);
                Assert.False(downloader.IsBusy);
            }
        }

        /// <summary>
        /// The test expects all four failures to surface as DownloadError.Timeout, including the
        /// 404 and the refused connection.
        /// </summary>
        [Fact]
        public void ANotFoundARefusedPortAMalformedAddressOrALateAnswerReportsTimeout()
        {
            using (var server = new LocalServer(c => Answer(c, 404, new byte[0])))
            {
                var dispatcher = Dispatcher.CurrentDispatcher;
                var downloader = new RomDownloader(dispatcher);
                var notFound = Download(downloader, server.Url("/missing.nes"));
                Assert.True(notFound[0].Error);
                Assert.Equal(DownloadError.Timeout, notFound[0].Exception.DownloadError);
                dispatcher.ProcessQueue();
                Assert.Equal("Status: Operation timed out.", downloader.Status);
            }

            // FreePort returns a port it has just released, so nothing is listening there and the
            // connection is refused.
            var refused = Download(new RomDownloader(Dispatcher.CurrentDispatcher), "http://127.0.0.1:" + FreePort() + "/game.nes");
            Assert.True(refused[0].Error);
            Assert.Equal(DownloadError.Timeout, refused[0].Exception.DownloadError);

            // The space inside the host name makes the address malformed.
            var malformed = Download(new RomDownloader(Dispatcher.CurrentDispatcher), "http://exa mple/game.nes");
            Assert.Equal(DownloadError.Timeout, Assert.Single(malformed).Exception.DownloadError);

            // The answer comes after the 5 s that Download waits.
            using (var server = new LocalServer(c => { Thread.Sleep(6500); Answer(c, 200, new byte[10]); }))
            {
                var late = Download(new RomDownloader(Dispatcher.CurrentDispatcher), server.Url("/late.nes"));
                Assert.Equal(DownloadError.Timeout, Assert.Single(late).Exception.DownloadError);
            }
        }

        [Fact]
        public void AConnectionCutWhileTheFileIsWrittenIsReported()
        {
            using (var server = new LocalServer(c =>
            {
                // The header promises 1000 bytes, but only 10 are sent before Abort resets the
                // connection. The body therefore ends early, and the test expects InvalidFile
                // rather than Timeout.
                c.Response.ContentLength64 = 1000;
                c.Response.OutputStream.Write(new byte[10], 0, 10);
                c.Response.OutputStream.Flush();
                c.Response.Abort();
            }))
            {
                var cut = Download(new RomDownloader(Dispatcher.CurrentDispatcher), server.Url("/cut.nes"));
                Assert.Equal(DownloadError.InvalidFile, Assert.Single(cut).Exception.DownloadError);
            }
        }

        [Fact]
        public void AbortReportsAbortedOnceAndTheNextDownloadRuns()
        {
            // Requested signals that the request has reached the server, and release holds back
            // the answer, so Abort runs while the download is in flight.
            var requested = new ManualResetEventSlim();
            var release = new ManualResetEventSlim();
            var downloader = new RomDownloader(Dispatcher.CurrentDispatcher);
            using (var server = new LocalServer(c => { requested.Set(); release.Wait(10000); Answer(c, 200, new byte[10]); }))
            {
                var results = new List<WebRequestClientEventArgs>();
                downloader.DownloadCompleted += (s, e) => { lock (results) results.Add(e); };
                // Download runs on a worker thread so the test thread stays free to call Abort.
                // Join waits for it to return once release lets the server answer.
                var worker = new Thread(() => downloader.Download(server.Url("/slow.nes")));
                worker.Start();
                Assert.True(requested.Wait(10000));

                downloader.Abort();
                release.Set();
                worker.Join();

                Assert.True(downloader.IsAborted);
                // Exactly one completion is expected, and it carries Aborted, even though the
                // server still answers after the abort.
                lock (results) Assert.Equal(DownloadError.Aborted, Assert.Single(results).Exception.DownloadError);
            }

            // The same downloader fetches again after the abort.
            using (var again = new LocalServer(c => Answer(c, 200, new byte[10])))
                Assert.False(Assert.Single(Download(downloader, again.Url("/again.nes"))).Error);
        }
    }
}
