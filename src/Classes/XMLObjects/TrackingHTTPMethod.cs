namespace BrivoTra.Classes.XMLObjects
{
    /// <summary>
    /// How TrackingService sends its calls: GET in the query string, POST as a form body.
    /// </summary>
    public enum TrackingHTTPMethod
    {
        GET,
        POST
    }
}
