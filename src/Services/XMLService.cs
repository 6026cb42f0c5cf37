/*
 * Parses the launcher's XML configuration string in one pass and pushes its values into
 * StateService and ResourceService. This covers tracking settings, container parts, prerequisites,
 * required layout and text settings, slides, strings, button images, links and, when installing
 * after extraction, install metadata. Order matters because ReplaceCustomValues reads the game
 * name and the tracking custom values, so both are loaded before any text is expanded. Any
 * failure, such as a missing required element or an unparsable number, is caught and reported only
 * as a false return plus a debug trace.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Xml;
using BrivoTra.Classes.XMLObjects;
using BrivoTra.Properties;

namespace BrivoTra.Services
{
    /// <summary>
    /// Reads the launcher configuration and loads it into StateService and ResourceService. Parts,
    /// prerequisites and install metadata are read from elements under the BrivoTra root.
    /// </summary>
    public static class XMLService
    {
        /// <summary>
        /// Set once a Tracking element has been read. Later Init calls keep the first tracking
        /// settings and do not add its custom values again.
        /// </summary>
        private static bool IgnoreTracking = false;

        public static bool Init(string xml)
        {
            try
            {
                var doc = new XmlDocument();
                doc.LoadXml(xml);
                var parts = doc.SelectNodes("BrivoTra/ClientContainer/Part");
                

                if (!IgnoreTracking)
                {
                    var tracking = doc.SelectSingleNode("BrivoTra/Tracking");
                    if (tracking != null)
                    {
                        IgnoreTracking = true;
                        StateService.TrackingEnabled = true;
                        StateService.TrackingURL = tracking.Attributes["url"].Value;
                        // Only the exact value GET selects GET; any other method value, including
                        // lowercase get, selects POST.
                        StateService.TrackingHTTPMethod = tracking.Attributes["method"].Value == "GET" ? TrackingHTTPMethod.GET : TrackingHTTPMethod.POST;
                        // A missing TrackDownloadProgress or TrackInstallProgress child throws
                        // here, which makes Init return false.
                        StateService.TrackingDownloadProgress = int.Parse(tracking.SelectSingleNode("TrackDownloadProgress").InnerText);
                        StateService.TrackingInstallProgress = int.Parse(tracking.SelectSingleNode("TrackInstallProgress").InnerText);
                        var customValues = tracking.SelectNodes("TrackCustomValue");
                        if (customValues != null)
                        {
                            foreach (XmlNode n in customValues)
                            {
                                StateService.TrackingCustomValues.Add(n.Attributes["name"].Value, n.InnerText);
                            }
                        }
                    }
                }

                // GameName is set before any ReplaceCustomValues call below, because that method
                // substitutes it for {gamename}.
                StateService.GameName = doc.SelectNodes("BrivoTra/GameName")[0].InnerText;
                // Each of the three ClientContainer attributes is optional and keeps its
                // StateService value when absent. A missing ClientContainer element throws and
                // fails Init.
                if (doc.SelectSingleNode("BrivoTra/ClientContainer").Attributes["clientContainerSize"] != null)
                {
                    StateService.ClientContainer.ContainerDownloadSize =
                        long.Parse(
                            doc.SelectSingleNode("BrivoTra/ClientContainer").Attributes["clientContainerSize"]
                                .Value);
                }

                if (doc.SelectSingleNode("BrivoTra/ClientContainer").Attributes["clientInstallSize"] != null)
                {
                    StateService.ClientContainer.ClientInstallSize =
                        long.Parse(
                            doc.SelectSingleNode("BrivoTra/ClientContainer").Attributes["clientInstallSize"]
                                .Value);
                }

                if (doc.SelectSingleNode("BrivoTra/ClientContainer").Attributes["installAfterExtract"] != null)
                {
                    StateService.ClientContainer.InstallAfterExtract =
                        Convert.ToBoolean(
                            doc.SelectSingleNode("BrivoTra/ClientContainer").Attributes["installAfterExtract"]
                                .Value);
                }

                foreach (XmlNode n in parts)
                {
                    // A part without numFiles or containername aborts the whole parse with an
                    // exception, which Init turns into false.
                    if (n.Attributes == null) throw new Exception("Unable to parse ClientContainer - All Attributes are missing!!!");
                    if (n.Attributes["numFiles"] == null) throw new Exception("Unable to parse ClientContainer - Attribute: numFiles is missing/empty!");
                    if (n.Attributes["containername"] == null) throw new Exception("Unable to parse ClientContainer - Attribute: containername is missing/empty!");
                    string fileLocation = n.InnerText;
                    string containername = n.Attributes["containername"].Value;
                    int numFiles = int.Parse(n.Attributes["numFiles"].Value);
                    // Only the presence of noextract is checked, whatever its value, and the same
                    // holds for nocleanup.
                    var extract = n.Attributes["noextract"] == null;
                    string extractPath = n.Attributes["path"] == null ? "" : n.Attributes["path"].Value;
                    var cleanup = n.Attributes["nocleanup"] != null;

                    // Extracted containers are split into numbered files. For containername game
                    // and fileLocation files/, index 3 gives files/game_03.ga and index 12 gives
                    // files/game_12.ga. Non-extracted parts register the same unnumbered location
                    // once per index, with the path attribute and no cleanup.
                    for (int i = 0; i < numFiles; i++)
                    {
                        if (extract)
                            ResourceService.AddContainerPart(fileLocation + containername + "_" + (i <= 9 ? "0" + i : i.ToString()) + ".ga", i.ToString(), containername, "", cleanup);
                        else
                            ResourceService.AddContainerPart(fileLocation + containername, i.ToString(), containername, extractPath, false);
                    }

                    ResourceService.AddContainerBox(containername, numFiles);
                }

                var prereqs = doc.SelectNodes("BrivoTra/Prerequisites/Part");
                foreach (XmlNode n in prereqs)
                {
                    // The param attribute is optional and defaults to an empty string before token
                    // replacement.
                    string param = "";
                    if (n.Attributes != null && n.Attributes["param"] != null)
                        param = n.Attributes["param"].Value;

                    StateService.Prerequisites.Add(new PreReqs(n.InnerText, ReplaceCustomValues(param)));
                }

                // From here on, each required element is read as SelectNodes(...)[0]. When one is
                // missing, the list indexer yields null, reading InnerText throws, and Init
                // returns false.
                StateService.MaxDownloadThreads = int.Parse(doc.SelectNodes("BrivoTra/MaxDownloadThreads")[0].InnerText);
                StateService.WebsiteOnComplete = ReplaceCustomValues(doc.SelectNodes("BrivoTra/WebsiteOnComplete")[0].InnerText);
                StateService.DefaultInstallPath = doc.SelectNodes("BrivoTra/DefaultDir")[0].InnerText;
                // DefaultParentDir is optional and becomes null when absent.
                StateService.DefaultInstallParentPath = doc.SelectNodes("BrivoTra/DefaultParentDir").Count > 0 ? doc.SelectNodes("BrivoTra/DefaultParentDir")[0].InnerText : null;
                StateService.LinksStartXOffset = int.Parse(doc.SelectNodes("BrivoTra/LinksStartXOffset")[0].InnerText);
                StateService.MainBackgroundImage = doc.SelectNodes("BrivoTra/BackgroundImage")[0].InnerText;
                StateService.ProgressBarBackImage = doc.SelectNodes("BrivoTra/ProgressBarBackground")[0].InnerText;
                StateService.ProgressBarFillImage = doc.SelectNodes("BrivoTra/ProgressBarFill")[0].InnerText;
                // Parsed with the en-US culture, so a value such as 3.5 uses a dot as the decimal
                // separator whatever the machine's locale.
                StateService.ProgressBarWidthPerPercent = double.Parse(doc.SelectNodes("BrivoTra/ProgressBarWidthPerPercent")[0].InnerText,
                        System.Globalization.CultureInfo.CreateSpecificCulture("en-US")); 
                
                StateService.PausePromptBackgroundImage = doc.SelectNodes("BrivoTra/PausePromptBackgroundImage")[0].InnerText;
                StateService.ResumeShortcutName = ReplaceCustomValues(doc.SelectNodes("BrivoTra/ResumeShortcutName")[0].InnerText);
                StateService.RunOnComplete = doc.SelectNodes("BrivoTra/RunOnComplete")[0].InnerText;
                StateService.CreateShortcutName = ReplaceCustomValues(doc.SelectNodes("BrivoTra/CreateShortcutName")[0].InnerText);
                StateService.CreateShortcutTarget = doc.SelectNodes("BrivoTra/CreateShortcutTarget")[0].InnerText;

                var slides = doc.SelectNodes("BrivoTra/ProgressSlider/Slide");
                foreach (XmlNode n in slides)
                {

                    // Each slide's Link and URL are expanded with the same tokens as the other
                    // settings before the slide is stored.
                    XO_SliderSlide slide = new XO_SliderSlide(n);
                    slide.Link = ReplaceCustomValues(slide.Link);
                    slide.URL = ReplaceCustomValues(slide.URL);
                    ResourceService.AddSlide(slide);
                }

                var strings = doc.SelectNodes("BrivoTra/Strings/String");
                foreach (XmlNode n in strings)
                {
                    // A String or ButtonImage element without a key attribute throws and fails the
                    // whole parse.
                    ResourceService.AddString(n.Attributes["key"].Value, n.InnerText);
                }

                var buttonImages = doc.SelectNodes("BrivoTra/ButtonImages/ButtonImage");
                foreach (XmlNode n in buttonImages)
                {
                    ResourceService.AddButton(n.Attributes["key"].Value, n.InnerText);
                }
                var links = doc.SelectNodes("BrivoTra/Links/Link");
                foreach (XmlNode n in links)
                {
                    ResourceService.AddLink(new XO_Link(n));
                }

                // Install metadata is read only when installAfterExtract was true. Each missing
                // element becomes an empty string, except the uninstall link name, which keeps its
                // existing value.
                if (StateService.ClientContainer.InstallAfterExtract)
                {
                    StateService.AppName = doc.SelectNodes("BrivoTra/AppName").Count > 0 ? doc.SelectNodes("BrivoTra/AppName")[0].InnerText : "";
                    StateService.AppVersion = doc.SelectNodes("BrivoTra/AppVersion").Count > 0 ? doc.SelectNodes("BrivoTra/AppVersion")[0].InnerText : "";
                    StateService.AppUrl = doc.SelectNodes("BrivoTra/AppUrl").Count > 0 ? doc.SelectNodes("BrivoTra/AppUrl")[0].InnerText : "";
                    StateService.HelpUrl = doc.SelectNodes("BrivoTra/HelpUrl").Count > 0 ? doc.SelectNodes("BrivoTra/HelpUrl")[0].InnerText : "";
                    StateService.AppPublisher = doc.SelectNodes("BrivoTra/AppPublisher").Count > 0 ? doc.SelectNodes("BrivoTra/AppPublisher")[0].InnerText : "";
                    StateService.AppDisplayIcon = doc.SelectNodes("BrivoTra/AppDisplayIcon").Count > 0 ? doc.SelectNodes("BrivoTra/AppDisplayIcon")[0].InnerText : "";
                    StateService.AppPublisherUrl = doc.SelectNodes("BrivoTra/AppPublisherUrl").Count > 0 ? doc.SelectNodes("BrivoTra/AppPublisherUrl")[0].InnerText : "";
                    StateService.AppCopyright = doc.SelectNodes("BrivoTra/AppCopyright").Count > 0 ? doc.SelectNodes("BrivoTra/AppCopyright")[0].InnerText : "";
                    StateService.AppStartmenuGroup = doc.SelectNodes("BrivoTra/AppStartmenuGroup").Count > 0 ? doc.SelectNodes("BrivoTra/AppStartmenuGroup")[0].InnerText : "";
                    StateService.CreateUninstallShortcutName = doc.SelectNodes("BrivoTra/AppUninstallLinkName").Count > 0 ? doc.SelectNodes("BrivoTra/AppUninstallLinkName")[0].InnerText : StateService.CreateUninstallShortcutName;

                    // Only the first GameProcessName is added to ProcessNames.
                    if (doc.SelectNodes("BrivoTra/GameProcessName").Count > 0)
                    {
                        StateService.ProcessNames.Add(doc.SelectNodes("BrivoTra/GameProcessName")[0].InnerText);
                    }
                }

                

                return true;

            }
            catch (Exception e)
            {
                Debug.WriteLine(e.Message + e.StackTrace);
                // The failure is not rethrown: callers only see false, and the message and stack
                // trace go to the debug output.
                return false;
            }
        }

        /// <summary>
        /// Expands placeholders in SrcText: {custom:name} for each tracking custom value, then
        /// {hwuuid}, {hwid}, {duid} and {gamename}. Example: with a custom value ref = abc,
        /// page?r={custom:ref} becomes page?r=abc.
        /// </summary>
        public static string ReplaceCustomValues(string SrcText)
        {
            String output = SrcText;
            foreach (var e in StateService.TrackingCustomValues)
            {
                // The check looks for the bare key in the original text, not the full token. It
                // skips the Replace only when the key cannot occur at all.
                if (SrcText.Contains(e.Key))
                {
                    output = output.Replace("{custom:" + e.Key + "}", e.Value);
                }
            }
            // GetUUID and GenerateHWID are called on every call, whether or not the text contains
            // their tokens.
            output = output.Replace("{hwuuid}", UtilService.GetUUID());
            output = output.Replace("{hwid}", UtilService.GenerateHWID() + "");
            output = output.Replace("{duid}", Resources.DUID);
            output = output.Replace("{gamename}", StateService.GameName);

            return output;
        }
    }
}
