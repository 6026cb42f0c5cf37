/*
 * Reports installer events to a tracking endpoint. Each event method builds a TrackingCall named
 * after its event, attaches custom values and passes it to Send. Send starts an asynchronous
 * WebClient request, either as a GET query string or as a form-encoded POST, depending on
 * StateService.TrackingHTTPMethod. The progress methods share static lists that record which
 * interval boundaries are due and which values were already sent, so repeated reports produce at
 * most one call per boundary in a process. ExtractStop reports only once, and isSending reflects
 * whichever request started or finished most recently.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrivoTra.Classes;
using System.Net;
using System.IO;
using System.Net.Cache;
using BrivoTra.Classes.XMLObjects;
using System.Windows;
using BrivoTra.Properties;
using System.Web;
using System.Runtime.InteropServices;
using System.Management;

namespace BrivoTra.Services
{
    public static class TrackingService
    {
        /// <summary>
        /// Download percents that are due to be reported; a reported percent is sent only if it
        /// appears here. Entries are added and never removed while the process runs. With an
        /// interval of 10, a report of 7 registers 10, and a later report of exactly 10 is sent and
        /// registers 20.
        /// </summary>
        private static List<int> DownloadPercentFinished = new List<int>();
        /// <summary>
        /// The install counterpart of DownloadPercentFinished, holding file-count boundaries
        /// produced by GetNextInstallProgress.
        /// </summary>
        private static List<int> InstallPercentFinished = new List<int>();

        /// <summary>
        /// Set after the first ExtractStop call is sent and never reset here, so later ExtractStop
        /// calls in the same process send nothing.
        /// </summary>
        private static bool ExtractStopped = false;

        /// <summary>
        /// A single flag rather than a counter: Send sets it and either completion handler clears
        /// it, so with overlapping requests it follows the latest event.
        /// </summary>
        public static bool isSending = false;


        internal static void DownloadProgress(int percent, double dlspeed)
        {
            // Always a multiple strictly above percent: with interval 10, percent 13 gives 20 and
            // percent 10 also gives 20.
            int nextpercentinterval = UtilService.GetNextDownloadProgress(percent);
            if (DownloadPercentFinished.Contains(nextpercentinterval) == false)
            {
                DownloadPercentFinished.Add(nextpercentinterval); //Immediately add the next percent so that there are no multi definitions
            }

            // Sends only when the percent lands exactly on a boundary registered by an earlier
            // call, and SentDownloadPercents limits each value to one send. A boundary that the
            // reported percent jumps over is never sent.
            if (DownloadPercentFinished.Contains(percent) && !SentDownloadPercents.Contains(percent))
            {
                SentDownloadPercents.Add(percent);
                DownloadPercentFinished.Add(percent);

                // dspeed is passed through as the caller measured it; no unit conversion happens
                // here.
                TrackingCall call = TrackingCall.Create("DownloadProgress");
                call.AddCustomValue("dpercent", percent);
                call.AddCustomValue("dspeed", dlspeed);

                Send(call);
            }


        }


        internal static void ExtractProgress(int filecount, int filesize)
        {
            // Same boundary scheme as DownloadProgress, keyed on filecount and the install
            // interval, with SentExtractFileCounts limiting each value to one send.
            int nextpercentinterval = UtilService.GetNextInstallProgress(filecount);
            if (InstallPercentFinished.Contains(nextpercentinterval) == false)
            {
                InstallPercentFinished.Add(nextpercentinterval); //Immediately add the next percent so that there are no multi definitions
            }

            if (InstallPercentFinished.Contains(filecount) && !SentExtractFileCounts.Contains(filecount))
            {
                SentExtractFileCounts.Add(filecount);
                InstallPercentFinished.Add(filecount);

                // fsdone is the caller's filesize, passed unchanged alongside the file count.
                TrackingCall call = TrackingCall.Create("ExtractProgress");
                call.AddCustomValue("fcdone", filecount);
                call.AddCustomValue("fsdone", filesize);
                

                Send(call);
            }


        }



        /// <summary>
        /// Sends one session call that carries the time zone, language, OS and hardware details,
        /// resume state, CDN node and all configured custom values. The WMI lookups run
        /// synchronously on the calling thread before the request is started.
        /// </summary>
        internal static void SessionStart()
        {
            TrackingCall call = TrackingCall.Create("SessionStart");
            // .Hours drops the minutes, so an offset of +05:30 is sent as "5" and -03:30 as "-3".
            call.AddCustomValue("tzone", TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now).Hours.ToString());
            // GetCountryCode returns the two-letter language of the current culture, for example
            // "en".
            call.AddCustomValue("locale", UtilService.GetCountryCode());

            call.AddCustomValue("os", UtilService.GetOSVersions());
            
            call.AddCustomValue("hwgpu", UtilService.GetGPU());
            call.AddCustomValue("hwcpu", UtilService.GetCPU());
            call.AddCustomValue("hwram", UtilService.GetRAM());
            call.AddCustomValue("hwuuid", UtilService.GetUUID());


            call.AddCustomValue("fromresume", StateService.CanResume);

            call.AddCustomValue("dnodeip", StateService.CDNNodeIP);




            // Configured custom values are added after the built-in ones.
            foreach (KeyValuePair<String, String> pair in StateService.TrackingCustomValues)
            {
                call.AddCustomValue(pair.Key, pair.Value);
            }

            Send(call);
        }

        internal static void SessionEnd()
        {
            // The event is sent under the name "SessionClose"; iscomplete reflects
            // StateService.Finished at the moment of the call.
            TrackingCall call = TrackingCall.Create("SessionClose");
            call.AddCustomValue("iscomplete", StateService.Finished);
            Send(call);
        }

        internal static void DownloadStart()
        {
            TrackingCall call = TrackingCall.Create("DownloadStart");
            // Only the install path is URL-encoded here; the byte counts are sent as decimal
            // strings.
            call.AddCustomValue("ipath", HttpUtility.UrlEncode(StateService.LocalInstallPath));
            call.AddCustomValue("dstotal", StateService.TotalBytesNeedToDownload.ToString());
            call.AddCustomValue("dsdone", StateService.DownloadedBytes.ToString());
            Send(call);
        }

        internal static void DownloadStop()
        {
            TrackingCall call = TrackingCall.Create("DownloadStop");
            Send(call);
        }

        internal static void DownloadError(Exception error, XO_ContainerPart part)
        {
            TrackingCall call = TrackingCall.Create("DownloadError");
            call.AddCustomValue("uri", HttpUtility.UrlEncode(part.RemotePath));
            if (error is WebException)
            {
                WebException e = (WebException) error;
                // GetHashCode on an int-based enum returns its underlying value, so errorcode is
                // the numeric WebExceptionStatus.
                call.AddCustomValue("errorcode", e.Status.GetHashCode());
                // Response is null when no HTTP response arrived, for example when the name could
                // not be resolved; the ?. operator then sends a null httpcode.
                call.AddCustomValue("httpcode", ((HttpWebResponse)e.Response)?.StatusCode.ToString());
            }
            else
            {
                // Errors that are not web errors report 0 for both codes, and their message is
                // still sent below.
                call.AddCustomValue("errorcode", 0);
                call.AddCustomValue("httpcode", 0);
            }
            call.AddCustomValue("errormsg", error.Message);
            Send(call);
        }

        internal static void ExtractStart(int files, long size)
        {
            // The starting snapshot: done counts are fixed at 0 and the total size is sent as a
            // double.
            TrackingCall call = TrackingCall.Create("ExtractStart");
            call.AddCustomValue("fctotal", files);
            call.AddCustomValue("fcdone", 0);
            call.AddCustomValue("fstotal", (double)size);
            call.AddCustomValue("fsdone", 0);
            Send(call);
        }

        internal static void ExtractError(IOException error, string partname, string name)
        {
            TrackingCall call = TrackingCall.Create("ExtractError");
            call.AddCustomValue("pname", partname);
            call.AddCustomValue("fname", name);
            // The HRESULT carried by the IOException, which gives a numeric code for failures such
            // as a full disk or a sharing violation.
            call.AddCustomValue("errorcode", Marshal.GetHRForException(error));
            call.AddCustomValue("errormsg", error.Message);
            Send(call);
        }

        internal static void ExtractStop(int files, long size, bool complete)
        {
            if (ExtractStopped) return;
            TrackingCall call = TrackingCall.Create("ExtractStop");
            call.AddCustomValue("fcdone", files);
            call.AddCustomValue("fsdone", (double)size);
            call.AddCustomValue("iscomplete", complete);
            Send(call);
            ExtractStopped = true;
        }




        /// <summary>
        /// Paired with PrereqRunEnd to bracket running one prerequisite executable; ename
        /// identifies it in both calls.
        /// </summary>
        internal static void PrereqRunStart(string file)
        {

            TrackingCall call = TrackingCall.Create("PrereqRunStart");
            call.AddCustomValue("ename", file);
            Send(call);


        }




        internal static void PrereqRunEnd(string file, int exitcode)
        {

            TrackingCall call = TrackingCall.Create("PrereqRunEnd");
            call.AddCustomValue("ename", file);
            call.AddCustomValue("exitcode", exitcode);
            Send(call);


        }

        /// <summary>
        /// Records a click on a menu link, with its caption and target URL.
        /// </summary>
        internal static void MenuClicked(string text, string url)
        {
            TrackingCall call = TrackingCall.Create("MenuClicked");
            call.AddCustomValue("lname", text);
            call.AddCustomValue("lurl", url);
            Send(call);


        }

        /// <summary>
        /// Records a click on a slider item, with its text, target URL and image.
        /// </summary>
        internal static void SliderClick(string text, string image, string url)
        {

            TrackingCall call = TrackingCall.Create("SliderClick");
            call.AddCustomValue("sname", text);
            call.AddCustomValue("surl", url);
            call.AddCustomValue("simage", image);
            Send(call);


        }


       

        /// <summary>
        /// The call is fire-and-forget: Send returns before the request completes, and failures are
        /// only written to debug output, never retried. With GET, the query string is appended
        /// after "?" to TrackingURL. With POST, the same string becomes the form body.
        /// </summary>
        private static void Send(TrackingCall call)
        {
            isSending = true;
            WebClient wc = new WebClient();

            if (StateService.TrackingHTTPMethod == TrackingHTTPMethod.GET)
            {
                // The lambda passes call along so that both completion overloads share one
                // signature.
                wc.DownloadStringCompleted += (object o, DownloadStringCompletedEventArgs e) => SendComplete(e, call);
                wc.DownloadStringAsync(new Uri(StateService.TrackingURL + "?" + call.GetQuerystring()));
            }
          else
            {
                wc.UploadStringCompleted += (object o, UploadStringCompletedEventArgs e) => SendComplete(e, call);
                wc.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                wc.UploadStringAsync(new Uri(StateService.TrackingURL), call.GetQuerystring());
            }

        }



        /// <summary>
        /// Handles GET completion: it clears isSending and logs the outcome.
        /// </summary>
        private static void SendComplete(DownloadStringCompletedEventArgs e, TrackingCall call)
        {
            isSending = false;
            if (e.Error == null)
                System.Diagnostics.Debug.WriteLine("No Error Detected");
            else
                System.Diagnostics.Debug.WriteLine("Error occured: " + e.Error.Message);
        }

        /// <summary>
        /// Handles POST completion, with the same handling as the GET overload.
        /// </summary>
        private static void SendComplete(UploadStringCompletedEventArgs e, TrackingCall call)
        {
            isSending = false;
            if (e.Error == null)
                System.Diagnostics.Debug.WriteLine("No Error Detected");
            else
                System.Diagnostics.Debug.WriteLine("Error occured: " + e.Error.Message);
        }

        /// <summary>
        /// Values already sent; together with the Finished lists they keep each boundary to a
        /// single send.
        /// </summary>
        private static List<int> SentDownloadPercents = new List<int>();
        private static List<int> SentExtractFileCounts = new List<int>();
    }
}
