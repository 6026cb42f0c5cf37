using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using BrivoTra.Classes.XMLObjects;
using BrivoTra.Services;

namespace BrivoTra.Classes
{
    /// <summary>
    /// Downloads one container part into LocalPath + ".part" and moves it to LocalPath once it is
    /// complete, so that a half file never stands under the part's name. A later run goes on from
    /// where the .part file ends. The events are raised on the thread that runs Download().
    /// </summary>
    public class ResumableDownloader
    {
        #region Fields (4)

        private XO_ContainerPart Part;
        private bool Paused = false;
        private bool ExistingBytesReported = false;
        private const int BlockSize = 65536;

        #endregion Fields

        #region Events (3)

        /// <summary>
        /// The bytes since the last report, the part's percent, its estimated time left and the
        /// speed in MB/s.
        /// </summary>
        internal event Action<XO_ContainerPart, long, int, TimeSpan, double> OnProgress;
        internal event Action<XO_ContainerPart> OnComplete;
        internal event Action<string, bool, Exception, XO_ContainerPart> OnError;

        #endregion Events

        #region Constructors (1)

        public ResumableDownloader(XO_ContainerPart part)
        {
            Part = part;
        }

        #endregion Constructors

        #region Methods (3)

        /// <summary>
        /// Blocks until the part is complete, paused or has failed fatally. Errors without an HTTP
        /// error status are reported as not fatal, and the transfer then goes on.
        /// </summary>
        internal void Download()
        {
            Paused = false;
            string partPath = Part.LocalPath + ".part";

            // Bytes of an earlier run are reported once, so that a resumed run's totals reach 100 %.
            long existing = UtilService.GetLocalContentLength(partPath);
            if (!ExistingBytesReported && existing > 0)
            {
                OnProgress?.Invoke(Part, existing, UtilService.CalculatePercent(existing, Part.RemoteContentLength), TimeSpan.Zero, 0);
            }
            ExistingBytesReported = true;

            while (true)
            {
                try
                {
                    // False when paused: the .part file stays for a later resume.
                    if (!Transfer(partPath)) return;
                    break;
                }
                catch (WebException e)
                {
                    // A reply with an error status, such as 404, will not change on a retry.
                    bool fatal = e.Status == WebExceptionStatus.ProtocolError;
                    OnError?.Invoke(e.Message, fatal, e, Part);
                    if (fatal) return;
                }
                catch (IOException e)
                {
                    OnError?.Invoke(e.Message, false, e, Part);
                }
            }

            // Outside the try: DownloadService aborts this thread from inside the handler.
            OnComplete?.Invoke(Part);
        }

        /// <summary>
        /// The transfer loop stops after the block it is writing and leaves the .part file.
        /// </summary>
        internal void Pause()
        {
            Paused = true;
        }

        /// <summary>
        /// Asks for what the .part file lacks and writes it there. Returns true once the file is
        /// complete and stands at LocalPath.
        /// </summary>
        private bool Transfer(string partPath)
        {
            long existing = UtilService.GetLocalContentLength(partPath);

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Part.RemotePath);
            request.Method = "GET";
            request.Proxy = null;
            request.Timeout = 10000;
            if (existing > 0) request.AddRange(existing);

            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            {
                // A 206 reply holds the rest of the file; a 200 reply holds all of it.
                bool append = response.StatusCode == HttpStatusCode.PartialContent;
                long done = append ? existing : 0;
                long total = done + response.ContentLength;
                long received = 0;
                Stopwatch watch = Stopwatch.StartNew();

                using (Stream input = response.GetResponseStream())
                using (FileStream output = new FileStream(partPath, append ? FileMode.Append : FileMode.Create, FileAccess.Write))
                {
                    byte[] buffer = new byte[BlockSize];
                    int read;
                    while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        output.Write(buffer, 0, read);
                        done += read;
                        received += read;

                        double bytesPerSecond = received / Math.Max(watch.Elapsed.TotalSeconds, 0.001);
                        TimeSpan left = TimeSpan.FromSeconds((total - done) / bytesPerSecond);
                        OnProgress?.Invoke(Part, read, UtilService.CalculatePercent(done, total), left, bytesPerSecond / 1024 / 1024);

                        if (Paused) return false;
                    }
                }

                if (done < total)
                {
                    throw new IOException("The connection was closed before the part was complete.");
                }
            }

            if (File.Exists(Part.LocalPath)) File.Delete(Part.LocalPath);
            File.Move(partPath, Part.LocalPath);
            return true;
        }

        #endregion Methods
    }
}
