/*
 * Static store for the data the client is configured with: the container parts and boxes that
 * DownloadService fetches and extracts, text strings, button image URLs, slider slides, links, and
 * the window and progress bar images. Add methods fill the lists and dictionaries. Strings and
 * button URLs pass through XMLService.ReplaceCustomValues, and a repeated key replaces the earlier
 * value. Lookups fall back rather than fail: a missing string returns its own key, and a missing
 * button returns null.
 */
using System;
using System.Collections.Generic;
using BrivoTra.Classes.XMLObjects;
using System.Windows.Media.Imaging;
using System.Windows.Forms;

namespace BrivoTra.Services {


    public static class ResourceService {
        #region Fields

        private static List<XO_Link> Links = new List<XO_Link>();
        private static Dictionary<string, string> Strings = new Dictionary<string, string>();
        /// <summary>
        /// Shared with DownloadService, which sorts a copy of it and counts completions against its
        /// Count.
        /// </summary>
        internal static List<XO_ContainerPart> ClientContainerParts = new List<XO_ContainerPart>();
        /// <summary>
        /// Every box is extracted once all parts have downloaded.
        /// </summary>
        internal static List<XO_ContainerBox> ClientContainerBoxes = new List<XO_ContainerBox>();
        internal static BitmapImage MW_BackgroundImage;
        internal static BitmapImage PB_BackgroundImage;
        internal static BitmapImage PB_FillImage;
        #endregion

        #region Methods
        /// <summary>
        /// Parts are kept in the order they are added; DownloadService sorts them by offset.
        /// </summary>
        internal static void AddContainerPart(string PartURL, string Offset, string prefix, string sPath = "", bool keepAfterExtract = false)
        {
            ClientContainerParts.Add(new XO_ContainerPart(PartURL, Offset, prefix, sPath, keepAfterExtract));
        }

        internal static void AddContainerBox(string sPrefix, int nCount)
        {
            ClientContainerBoxes.Add(new XO_ContainerBox(sPrefix, nCount));
        }

        #region "Slider"
        private static List<XO_SliderSlide> SliderSlides = new List<XO_SliderSlide>();

        /// <summary>
        /// Returns the stored list itself, so changes made through it affect the slider data.
        /// </summary>
        internal static List<XO_SliderSlide> GetSliderList()
        {
            return SliderSlides;
        }

        /// <summary>
        /// Throws ArgumentOutOfRangeException for an index outside the list.
        /// </summary>
        internal static XO_SliderSlide GetSlide(int index)
        {
            return SliderSlides[index];
        }
        #endregion

        #region "General"
        /// <summary>
        /// Queues the image loads on the main window's dispatcher, because BitmapImage objects
        /// belong to the thread that creates them. The three images stay null until that queued
        /// work runs.
        /// </summary>
        internal static void Init()
        {
            StateService.MainWindow.Dispatcher.BeginInvoke(new MethodInvoker(() =>
            {
                MW_BackgroundImage = LoadImage(StateService.MainBackgroundImage);
                PB_BackgroundImage = LoadImage(StateService.ProgressBarBackImage);
                PB_FillImage = LoadImage(StateService.ProgressBarFillImage);
            }));

        }

        /// <summary>
        /// Message shown when the settings fail to load, keyed by two-letter code.
        /// </summary>
        private static Dictionary<string, string> XMLLoadErrorByLanguage = new Dictionary<string, string>() {
            { "en", "Failed to load downloader settings. Please contact talmenia support."},
            { "de", "Es konnte keine Verbindung zum Server hergestellt werden. Bitte überprüfe deine Internetverbindung."},
            { "es", "Error al cargar las opciones de la descarga. Por favor contacta con el soporte de talmenia."},
            { "fr", "Erreur de chargement des paramètres. Veuillez contacter le support de talmenia."},
            { "pl", "Problem z zaladowaniem ustawien. Prosze sie skontaktowac z supportem talmenia."},
            { "ru", "Не удалось загрузить параметры загрузчика. Обратитесь в службу поддержки talmenia."},
            { "it", "Impossibile caricare le impostazioni del downloader. Si prega di contattare il supporto talmenia."},
        };

        /// <summary>
        /// Uses the entry for the current country code, or the English one when there is none.
        /// </summary>
        internal static string GetXMLLoadError()
        {
            return XMLLoadErrorByLanguage.ContainsKey(UtilService.GetCountryCode()) ? XMLLoadErrorByLanguage[UtilService.GetCountryCode()] : XMLLoadErrorByLanguage["en"];
        }
        #endregion

        #region "Strings + Links"
        /// <summary>
        /// Stores the value after custom values are substituted; a later call with the same key
        /// overwrites it.
        /// </summary>
        internal static void AddString(string key, string value) {
            if(Strings.ContainsKey(key)) {
                Strings[key] = XMLService.ReplaceCustomValues(value);                
            } else {
                Strings.Add(key, XMLService.ReplaceCustomValues(value));
            }
        }

        internal static void AddSlide(XO_SliderSlide slide)
        {
            SliderSlides.Add(slide);
        }

        #region Buttons
        private static Dictionary<string, string> ButtonImageURLs = new Dictionary<string, string>();
        internal static void AddButton(string key, string url)
        {
            if(ButtonImageURLs.ContainsKey(key)) {
                ButtonImageURLs[key] = XMLService.ReplaceCustomValues(url);
            } else {
                ButtonImageURLs.Add(key, XMLService.ReplaceCustomValues(url));
            }
        }

        /// <summary>
        /// Loads a new image from the URL on every call, and returns null for an unknown key.
        /// </summary>
        internal static BitmapImage GetButtonImage(string key)
        {
            return (ButtonImageURLs.ContainsKey(key)) ? LoadImage(ButtonImageURLs[key]) : null;
        }
        #endregion
        /// <summary>
        /// Falls back to the key itself, so callers always get some text.
        /// </summary>
        public static string GetString(string key) {
            return Strings.ContainsKey(key) ? Strings[key] : key;
        }

        internal static void AddLink(XO_Link link)
        {
            Links.Add(link);
        }

        internal static List<XO_Link> GetLinkList() => Links;
        #endregion

        #region Util stuff
        /// <summary>
        /// Builds a BitmapImage from an absolute URI; new Uri throws UriFormatException on a
        /// relative or malformed string.
        /// </summary>
        internal static BitmapImage LoadImage(string url)
        {
            BitmapImage img = new BitmapImage();
            img.BeginInit();
            img.UriSource = new Uri(url);
            img.EndInit();
            return img;
        }

       
        #endregion
        #endregion

    }
}
