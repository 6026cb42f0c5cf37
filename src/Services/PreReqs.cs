/*
 * Holds one prerequisite as a file path and a parameter string, both set in the constructor and
 * exposed only through getters; StateService keeps a list of these.
 */
namespace BrivoTra.Services {
    public class PreReqs
    {
        #region Properties (2)

        public string GetFilePath
        {
            get { return _sFilePath; }
        }

        public string GetFileParams
        {
            get { return _sParams; }
        }

        #endregion Properties 

        #region Fields (2)

        private string _sFilePath = "";
        private string _sParams = "";

        #endregion Fields 

        #region Constructors (1) 

        public PreReqs(string sFilePath, string sParams)
        {
            _sFilePath = sFilePath;
            _sParams = sParams;

        }

        #endregion Constructors 
    }
}
