using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace BrivoTra.Classes
{
    /// <summary>
    /// One event for TrackingService.Send: the event name and its values, in the order added.
    /// </summary>
    public class TrackingCall
    {
        #region Fields (1)

        private List<KeyValuePair<string, string>> Values = new List<KeyValuePair<string, string>>();

        #endregion Fields

        #region Methods (3)

        internal static TrackingCall Create(string eventName)
        {
            TrackingCall call = new TrackingCall();
            call.AddCustomValue("event", eventName);
            return call;
        }

        internal void AddCustomValue(string name, object value)
        {
            // The invariant culture writes 2.5 as "2.5" on any machine; null is written empty.
            Values.Add(new KeyValuePair<string, string>(name, Convert.ToString(value, CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// "event=Name&amp;name=value&amp;...". Nothing is URL-encoded here: the callers encode
        /// what needs it.
        /// </summary>
        internal string GetQuerystring()
        {
            return String.Join("&", Values.Select(pair => pair.Key + "=" + pair.Value));
        }

        #endregion Methods
    }
}
