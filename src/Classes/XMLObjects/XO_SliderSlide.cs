using System.Windows.Media.Imaging;
using System.Xml;

namespace BrivoTra.Classes.XMLObjects
{
    /// <summary>
    /// One BrivoTra/ProgressSlider/Slide element: its text is the title, image the picture's URL,
    /// link what a click opens and lifetime how long the slide shows, in milliseconds.
    /// </summary>
    public class XO_SliderSlide
    {
        #region Fields (5)

        internal string Title;
        internal string URL;
        internal string Link;
        internal int Lifetime;
        internal BitmapImage Image;

        #endregion Fields

        #region Constructors (1)

        public XO_SliderSlide(XmlNode node)
        {
            Title = node.InnerText;
            URL = node.Attributes["image"].Value;
            Link = node.Attributes["link"].Value;
            Lifetime = int.Parse(node.Attributes["lifetime"].Value);
        }

        #endregion Constructors
    }
}
