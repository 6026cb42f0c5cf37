namespace BrivoTra.Classes.ClientObjects
{
    /// <summary>
    /// The attributes of the BrivoTra/ClientContainer element that XMLService reads.
    /// </summary>
    public class ClientContainer
    {
        #region Fields (3)

        internal long ContainerDownloadSize;
        internal long ClientInstallSize;
        internal bool InstallAfterExtract;

        #endregion Fields
    }
}
