/*
 * Tests ResumableDownloader against a local HttpListener that serves a fixed 300000-byte random
 * payload. The listener honours "bytes=N-" ranges, and it can answer with an error status or cut
 * one reply short. Each test builds a part for data_00.ga in a fresh temp folder and runs Download
 * on a pool thread with a 30 second limit. It then checks the file at LocalPath, the Range headers
 * the server saw, and what the OnProgress, OnError and OnComplete handlers collected. xUnit builds
 * a new instance for each test, so Status, DropOnce and the lists start empty every time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using BrivoTra.Classes;
using BrivoTra.Classes.XMLObjects;
using Xunit;

namespace BrivoTra.Tests
{
    /// <summary>
    /// Downloads from an HttpListener on 127.0.0.1 that serves Data and honours Range.
    /// </summary>
    public class ResumableDownloaderTests : IDisposable
    {
        private readonly byte[] Data = new byte[300000];
        private readonly HttpListener Listener = new HttpListener();
        private readonly List<string> Ranges = new List<string>();
        private readonly string Url;
        private readonly string Folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        private int Status = 200;
        private bool DropOnce = false;

        private readonly List<long> Deltas = new List<long>();
        private readonly List<bool> Errors = new List<bool>();
        private int Completed = 0;

        public ResumableDownloaderTests()
        {
            // Seed 7 gives the same payload on every run, so a failing comparison can be repeated.
            new Random(7).NextBytes(Data);
            Directory.CreateDirectory(Folder);
            // Binding to port 0 lets the system pick a free port, which is read, released and then
            // handed to HttpListener as the prefix.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = "http://127.0.0.1:" + port + "/";
            Listener.Prefixes.Add(Url);
            Listener.Start();
            // A background thread does not keep the test process alive, and Listener.Close in
            // Dispose makes GetContext throw, which ends Serve.
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            Listener.Close();
            Directory.Delete(Folder, true);
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try { context = Listener.GetContext(); }
                catch (Exception) { return; }

                string range = context.Request.Headers["Range"];
                // Ranges is written from the server thread and read by the test thread, hence the
                // lock.
                lock (Ranges) Ranges.Add(range);
                if (Status != 200)
                {
                    context.Response.StatusCode = Status;
                    context.Response.Close();
                    continue;
                }

                // "bytes=100000-" gives start 100000 once the prefix and trailing dash are
                // stripped. With no Range header the reply starts at 0 with status 200.
                int start = range == null ? 0 : int.Parse(range.Substring("bytes=".Length).TrimEnd('-'));
                if (range != null) context.Response.StatusCode = 206;
                context.Response.ContentLength64 = Data.Length - start;
                Stream output = context.Response.OutputStream;
                // One reply carries only half of what it announces: from start 0, that is 150000
                // of 300000 bytes. The client then sees the body end early and retries with a
                // Range for what the .part file holds.
                if (DropOnce)
                {
                    DropOnce = false;
                    output.Write(Data, start, (Data.Length - start) / 2);
                    output.Flush();
                    // The pause lets the flushed half reach the client before the connection is
                    // aborted.
                    Thread.Sleep(200);
                    context.Response.Abort();
                    continue;
                }
                output.Write(Data, start, Data.Length - start);
                context.Response.Close();
            }
        }

        /// <summary>
        /// A part as XMLService lists it and DownloadService.CollectContentLengths fills it.
        /// </summary>
        private XO_ContainerPart Part()
        {
            XO_ContainerPart part = new XO_ContainerPart(Url + "data_00.ga", "0", "data");
            part.LocalPath = Path.Combine(Folder, part.Filename);
            part.RemoteContentLength = Data.Length;
            return part;
        }

        private void Run(XO_ContainerPart part)
        {
            ResumableDownloader downloader = new ResumableDownloader(part);
            downloader.OnProgress += (p, downloaded, percent, left, speed) => Deltas.Add(downloaded);
            downloader.OnError += (message, fatal, exception, p) => Errors.Add(fatal);
            downloader.OnComplete += p => Completed++;
            // Wait returns false if Download has not returned within 30 seconds, which fails the
            // test instead of hanging it.
            Assert.True(Task.Run(() => downloader.Download()).Wait(TimeSpan.FromSeconds(30)));
        }

        [Fact]
        public void WholeDownloadEndsAtLocalPathAndReportsEveryByte()
        {
            XO_ContainerPart part = Part();
            Run(part);

            Assert.Equal(Data, File.ReadAllBytes(part.LocalPath));
            Assert.False(File.Exists(part.LocalPath + ".part"));
            // The per-block deltas add up to the whole file.
            Assert.Equal(Data.Length, Deltas.Sum());
            Assert.Equal(1, Completed);
            Assert.Empty(Errors);
            // A single request with no Range header, since no .part file existed before the run.
            Assert.Equal(new string[] { null }, Ranges);
        }

        [Fact]
        public void ResumeAsksForTheRestOfThePartFile()
        {
            XO_ContainerPart part = Part();
            byte[] first = new byte[100000];
            Array.Copy(Data, first, first.Length);
            // The first 100000 bytes of the payload sit in the .part file as if an earlier run had
            // stopped there.
            File.WriteAllBytes(part.LocalPath + ".part", first);
            Run(part);

            Assert.Equal(new[] { "bytes=100000-" }, Ranges);
            Assert.Equal(Data, File.ReadAllBytes(part.LocalPath));
            // 100000 reported once at the start plus 200000 from the transfer make 300000.
            Assert.Equal(Data.Length, Deltas.Sum());
            Assert.Equal(1, Completed);
        }

        [Fact]
        public void ErrorStatusIsFatalAndLeavesNoFile()
        {
            Status = 404;
            XO_ContainerPart part = Part();
            Run(part);

            // 404 is a ProtocolError, so there is exactly one fatal error and Download returns
            // without raising OnComplete.
            Assert.Equal(new[] { true }, Errors);
            Assert.Equal(0, Completed);
            Assert.False(File.Exists(part.LocalPath));
        }

        [Fact]
        public void DroppedConnectionIsNotFatalAndTheFileCompletes()
        {
            DropOnce = true;
            XO_ContainerPart part = Part();
            Run(part);

            Assert.Equal(new[] { false }, Errors);
            // The dropped request and the resumed one with a Range.
            Assert.Equal(2, Ranges.Count);
            Assert.Equal(Data, File.ReadAllBytes(part.LocalPath));
            Assert.Equal(1, Completed);
        }
    }
}
