/*
 * Base of the remote-control skin generators. GenerateSkin reads a remote unpacked under the
 * library path (<library>/<remote>/Remote.xml and its Images/<imgID>.png), measures the layout
 * images to get the remote's native size, lets the derived generator turn the layout XML into
 * XAML and writes that as Skin.xaml beside it. A layout whose image is missing makes the
 * generator use one plain background instead of the images. The XML helpers hand on to
 * ObreVel.Utilities.DataHelpers.
 */
namespace RCXamlSkinGen.RemoteLibrary
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.IO;
    using System.Text;
    using System.Xml;
    using ObreVel;
    using ObreVel.Utilities;

    /// <summary>
    /// RemoteGenerator
    /// </summary>
    public abstract class RemoteGenerator
    {
        #region Fields

        /// <summary>
        /// The folder holding one unpacked remote per subfolder; images are saved below it.
        /// </summary>
        protected string remotesDownloadPath;

        /// <summary>
        /// The subfolder (and package prefix) of the remote being converted.
        /// </summary>
        protected string outputSkinFolder;

        /// <summary>
        /// The ResourceDictionary root of the conversion in progress.
        /// </summary>
        protected XmlElement xamlDictionaryElement;

        /// <summary>
        /// Pixel size of each layout image found, by imgID.
        /// </summary>
        protected Dictionary<string, Size> images = new Dictionary<string, Size>();

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the RemoteGenerator class.
        /// </summary>
        /// <param name="remoteLibraryPath">the folder holding the unpacked remotes</param>
        protected RemoteGenerator(string remoteLibraryPath)
        {
            this.remotesDownloadPath = remoteLibraryPath;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Width and height of the whole remote: the extent of its layouts.
        /// </summary>
        protected int NativeWidth { get; set; }

        protected int NativeHeight { get; set; }

        #endregion

        #region methods

        /// <summary>
        /// Converts the remote unpacked in the named subfolder and writes its Skin.xaml there.
        /// </summary>
        /// <param name="remoteName">subfolder of the remote</param>
        public void GenerateSkin(string remoteName)
        {
            this.outputSkinFolder = remoteName;
            string folder = Path.Combine(this.remotesDownloadPath, remoteName);
            string xmlString = File.ReadAllText(Path.Combine(folder, "Remote.xml"));

            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(xmlString);

            bool isSolidBack = false;
            this.NativeWidth = 0;
            this.NativeHeight = 0;
            foreach (XmlNode layout in doc.SelectNodes("Remote/Layouts/Layout"))
            {
                string imgID = GetXmlAttribute(layout, "imgID");
                string imagePath = Path.Combine(Path.Combine(folder, "Images"), imgID + RemoteDwnldConstants.Skin_ImageExtension);
                int width = 0;
                int height = 0;
                if (File.Exists(imagePath))
                {
                    using (Image image = Image.FromStream(new MemoryStream(File.ReadAllBytes(imagePath))))
                    {
                        this.images[imgID] = image.Size;
                    }
                    width = this.images[imgID].Width;
                    height = this.images[imgID].Height;
                }
                else
                {
                    isSolidBack = true;
                }

                // Buttons may reach past a missing or smaller image.
                foreach (XmlNode button in layout.SelectNodes("Button"))
                {
                    width = Math.Max(width, ParseInt(GetXmlAttribute(button, "x")) + ParseInt(GetXmlAttribute(button, "w")));
                    height = Math.Max(height, ParseInt(GetXmlAttribute(button, "y")) + ParseInt(GetXmlAttribute(button, "h")));
                }
                this.NativeWidth = Math.Max(this.NativeWidth, ParseInt(GetXmlAttribute(layout, "x")) + width);
                this.NativeHeight = Math.Max(this.NativeHeight, ParseInt(GetXmlAttribute(layout, "y")) + height);
            }

            string xaml = ConvertXmlToXaml(xmlString, isSolidBack);
            File.WriteAllText(Path.Combine(folder, RemoteDwnldConstants.Skin_FileName), xaml, Encoding.UTF8);
        }

        /// <summary>
        /// ConvertXmlToXaml
        /// </summary>
        protected abstract string ConvertXmlToXaml(string xmlString, bool isSolidBack);

        /// <summary>
        /// ParseLayout
        /// </summary>
        protected abstract void ParseLayout(XmlNode node, XmlElement xamlParentElement);

        /// <summary>
        /// AddHitGeometry
        /// </summary>
        protected abstract void AddHitGeometry(XmlNode node);

        /// <summary>
        /// A plain dark background of the remote's native size.
        /// </summary>
        protected Image CreateRemoteSolidBackground()
        {
            Bitmap background = new Bitmap(this.NativeWidth, this.NativeHeight);
            using (Graphics graphics = Graphics.FromImage(background))
            {
                graphics.Clear(Color.FromArgb(255, 32, 32, 32));
            }
            return background;
        }

        /// <summary>
        /// Saves the image as PNG, creating its folder, and releases it; false when that fails.
        /// </summary>
        protected bool SaveImage(Image image, string path)
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                using (FileStream file = File.Create(path))
                {
                    image.Save(file, ImageFormat.Png);
                }
                return true;
            }
            catch (Exception e)
            {
                Utils.TraceException(e);
                return false;
            }
            finally
            {
                image.Dispose();
            }
        }

        /// <summary>
        /// Makes a XAML name out of any text: characters other than letters, digits and '_' become
        /// '_', and a leading digit (or an empty text) gets a '_' before it; "1 up" gives "_1_up".
        /// </summary>
        protected string GetStringValidForName(string text)
        {
            StringBuilder name = new StringBuilder();
            foreach (char c in GetString(text))
            {
                name.Append(char.IsLetterOrDigit(c) || c == '_' ? c : '_');
            }
            if (name.Length == 0 || char.IsDigit(name[0]))
            {
                name.Insert(0, '_');
            }
            return name.ToString();
        }

        protected static XmlElement AppendChild(XmlElement xamlParentElement, string prefix, string localName, string namespaceURI)
        {
            return DataHelpers.AppendChild(xamlParentElement, prefix, localName, namespaceURI);
        }

        protected static string GetXmlAttribute(XmlNode node, string name)
        {
            return DataHelpers.GetXmlAttribute(node, name);
        }

        protected static string GetString(object obj)
        {
            return DataHelpers.GetString(obj);
        }

        protected static int ParseInt(object obj)
        {
            return XamlHelpers.ParseInt(obj);
        }

        #endregion
    }
}
