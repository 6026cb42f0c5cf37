/*
 * Checks that GetQuerystring begins with the event, keeps values in the order added and formats
 * numbers in the invariant culture. Under de-DE, 2.5 would otherwise be written "2,5", and null
 * becomes an empty value. The finally block puts the thread's culture back for later tests.
 */
using System.Globalization;
using System.Threading;
using BrivoTra.Classes;
using Xunit;

namespace BrivoTra.Tests
{
    public class TrackingCallTests
    {
        [Fact]
        public void QuerystringStartsWithTheEventAndKeepsTheOrderInTheInvariantCulture()
        {
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                TrackingCall call = TrackingCall.Create("DownloadProgress");
                call.AddCustomValue("dpercent", 40);
                call.AddCustomValue("dspeed", 2.5);
                call.AddCustomValue("httpcode", null);

                Assert.Equal("event=DownloadProgress&dpercent=40&dspeed=2.5&httpcode=", call.GetQuerystring());
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }
    }
}
