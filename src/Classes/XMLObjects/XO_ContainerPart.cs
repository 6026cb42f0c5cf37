using System.Threading;

namespace BrivoTra.Classes.XMLObjects
{
    /// <summary>
    /// One file of a container, as XMLService lists it, with what DownloadService keeps of its
    /// download.
    /// </summary>
    public class XO_ContainerPart
    {
        #region Fields (12)

        internal string RemotePath;
        internal string Filename;
        internal int Offset;
        internal string Prefix;
        internal string nPath;
        internal bool KeepAfterExtract;
        internal bool AlreadyExtracted = false;

        internal string LocalPath;
        internal long LocalContentLength;
        internal long RemoteContentLength;
        internal Thread DownloadThread;
        internal ResumableDownloader Downloader;

        #endregion Fields

        #region Constructors (1)

        public XO_ContainerPart(string PartURL, string Offset, string prefix, string sPath = "", bool keepAfterExtract = false)
        {
            RemotePath = PartURL;
            // "http://host/files/data_03.ga" gives "data_03.ga".
            Filename = PartURL.Substring(PartURL.LastIndexOf('/') + 1);
            // A number, so that the sort in DownloadService.Start puts part 10 after part 9.
            this.Offset = int.Parse(Offset);
            Prefix = prefix;
            nPath = sPath;
            KeepAfterExtract = keepAfterExtract;
        }

        #endregion Constructors
    }
}
