/*
 * Stand-in for the remote-control download service (not the real one): the config set's
 * RemoteControls/rc_download points below REMOTES_PATH, and a GET there answers one remote
 * package, built from the layout file given to the stand-in (RemoteLayoutFile), whatever device
 * is asked for. The package is an OPC package: /Property.xml with a CabVersion (the layout file's
 * time), /Remote.xml (the layout itself) and a blank placeholder /Images/<imgID>.png for every
 * imgID of its Layout and Button elements, of the button's size or of the extent of the layout's
 * buttons. Without a layout file the answer is 404.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Net;
using System.Xml.Linq;

namespace SelleVan.Stubs
{
    public partial class AccountService
    {
        private const string REMOTES_PATH = "/services/rest/v1/remotes";

        /// <summary>
        /// The remote layout XML whose package is served.
        /// </summary>
        public string RemoteLayoutFile { get; set; }

        private XElement RemoteControlsApplication()
        {
            return new XElement("application", new XAttribute("name", "RemoteControls"), new XElement("rc_download", _baseUrl + REMOTES_PATH));
        }

        /// <summary>
        /// Answers a remote download with the package's bytes; false for other paths.
        /// </summary>
        private bool AnswerRemote(HttpListenerContext context)
        {
            if (!context.Request.Url.AbsolutePath.StartsWith(REMOTES_PATH) || context.Request.HttpMethod != "GET")
            {
                return false;
            }
            byte[] package = RemoteLayoutFile != null && File.Exists(RemoteLayoutFile) ? RemotePackage(RemoteLayoutFile) : new byte[0];
            context.Response.StatusCode = package.Length > 0 ? 200 : 404;
            context.Response.ContentType = "application/octet-stream";
            context.Response.ContentLength64 = package.Length;
            context.Response.OutputStream.Write(package, 0, package.Length);
            context.Response.Close();
            return true;
        }

        private static byte[] RemotePackage(string layoutFile)
        {
            XDocument layout = XDocument.Load(layoutFile);
            MemoryStream packed = new MemoryStream();
            using (Package package = Package.Open(packed, FileMode.Create))
            {
                XElement property = new XElement("Property", new XElement("CabVersion", new XAttribute("version", File.GetLastWriteTimeUtc(layoutFile).ToString("yyyyMMddHHmmss"))));
                AddPart(package, "/Property.xml", "text/xml", System.Text.Encoding.UTF8.GetBytes(property.ToString()));
                AddPart(package, "/Remote.xml", "text/xml", File.ReadAllBytes(layoutFile));

                HashSet<string> added = new HashSet<string>();
                foreach (XElement element in layout.Descendants().Where(x => (x.Name == "Layout" || x.Name == "Button") && (string)x.Attribute("imgID") != null))
                {
                    if (!added.Add((string)element.Attribute("imgID")))
                    {
                        continue;
                    }
                    IEnumerable<XElement> extent = element.Name == "Button" ? new XElement[] { element } : element.Elements("Button");
                    int width = Math.Max(1, extent.Select(x => (element == x ? 0 : (int)x.Attribute("x")) + (int)x.Attribute("w")).DefaultIfEmpty(1).Max());
                    int height = Math.Max(1, extent.Select(x => (element == x ? 0 : (int)x.Attribute("y")) + (int)x.Attribute("h")).DefaultIfEmpty(1).Max());
                    using (Bitmap image = new Bitmap(width, height))
                    using (MemoryStream png = new MemoryStream())
                    {
                        using (Graphics graphics = Graphics.FromImage(image))
                        {
                            graphics.Clear(element == extent.FirstOrDefault() ? Color.Gray : Color.DimGray);
                        }
                        image.Save(png, ImageFormat.Png);
                        AddPart(package, "/Images/" + (string)element.Attribute("imgID") + ".png", "image/png", png.ToArray());
                    }
                }
            }
            return packed.ToArray();
        }

        private static void AddPart(Package package, string name, string contentType, byte[] content)
        {
            PackagePart part = package.CreatePart(PackUriHelper.CreatePartUri(new Uri(name, UriKind.Relative)), contentType);
            using (Stream stream = part.GetStream())
            {
                stream.Write(content, 0, content.Length);
            }
        }
    }
}
