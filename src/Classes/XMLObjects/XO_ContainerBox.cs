namespace BrivoTra.Classes.XMLObjects
{
    /// <summary>
    /// One container of the client: the prefix its parts are named by and the number of parts.
    /// </summary>
    public class XO_ContainerBox
    {
        #region Fields (2)

        internal string _Prefix;
        internal int _Count;

        #endregion Fields

        #region Constructors (1)

        public XO_ContainerBox(string sPrefix, int nCount)
        {
            _Prefix = sPrefix;
            _Count = nCount;
        }

        #endregion Constructors
    }
}
