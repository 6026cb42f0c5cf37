using System.Xml;

namespace BrivoTra.Classes.XMLObjects
{
    /// <summary>
    /// One BrivoTra/Links/Link element: its text, and the attributes url, icon and color.
    /// </summary>
    public class XO_Link
    {
        #region Fields (4)

        internal string Text;
        internal string URL;
        internal string IconPath;
        internal string Color;

        #endregion Fields

        #region Constructors (1)

        public XO_Link(XmlNode node)
        {
            Text = node.InnerText;
            URL = node.Attributes["url"].Value;
            IconPath = node.Attributes["icon"].Value;
            Color = node.Attributes["color"].Value;
        }

        #endregion Constructors
    }
}
