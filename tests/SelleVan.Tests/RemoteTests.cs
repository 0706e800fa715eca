/*
 * Tests the remote-control skin pipeline: XamlHelpers.ParseInt, XamlWPFGenerator turning a
 * Remote.xml layout in a per-test folder under LocalAppPath/Temp into Skin.xaml, and a full
 * download through RCDownloaderSDK from an AccountService on a free port, followed by
 * SkinGenerator's conversion into an installed .spr package. The two generator tests carry
 * WpfFact, which skips them when the WPF Canvas type cannot be loaded. Each test names its remote
 * with a fresh GUID, and Dispose removes that remote's temp folder and installed package.
 */
using System;
using System.IO;
using System.Threading;
using System.Xml;
using ObreVel.Core;
using ObreVel.RemoteDownload;
using ObreVel.Utilities;
using RCXamlSkinGen;
using RCXamlSkinGen.XamlWPFGenerator;
using SelleVan.Stubs;
using SlingSDK.Core;
using Xunit;

namespace SelleVan.Tests
{
    /// <summary>
    /// XamlWPFGenerator reads WPF's dependency properties (Canvas, Button), so what runs through it
    /// needs PresentationFramework: skipped under Mono, which lacks it, and run under .NET Framework.
    /// </summary>
    sealed class WpfFactAttribute : FactAttribute
    {
        public WpfFactAttribute()
        {
            // Set in the constructor because xUnit reads Skip from the attribute instance, and a
            // non-null Skip skips the test.
            if (Type.GetType("System.Windows.Controls.Canvas, PresentationFramework, Version=4.0.0.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35") == null)
            {
                Skip = "needs PresentationFramework, which Mono lacks";
            }
        }
    }

    public class RemoteTests : IDisposable
    {
        /// <summary>
        /// The layout is read from the RemoteData folder next to the test assembly.
        /// </summary>
        static readonly string Layout = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "RemoteData", "Remote.xml");

        /// <summary>
        /// The remote's IR code, and so its package name.
        /// </summary>
        readonly string _name = "test" + Guid.NewGuid().ToString("N");

        static string Temp
        {
            get { return Utils.Instance.LocalAppPath + "/Temp"; }
        }

        string Installed
        {
            // The package that the conversion installs, named after the remote.
            get { return Utils.Instance.LocalAppPath + "\\Remotes\\" + _name + ".spr"; }
        }

        public void Dispose()
        {
            // Only created by the generator tests; File.Delete below needs no check, as it does
            // nothing for a missing file.
            if (Directory.Exists(Path.Combine(Temp, _name)))
            {
                Directory.Delete(Path.Combine(Temp, _name), true);
            }
            File.Delete(Installed);
        }

        /// <summary>
        /// The skin generator's XamlHelpers.ParseInt takes the first integer of a text.
        /// </summary>
        [Fact]
        public void FirstIntegerIsTakenFromTheText()
        {
            // "12, 34" gives 12, "5-7" gives 5 as the dash follows a digit, and "x=-3" gives -3
            // with its sign.
            Assert.Equal(new[] { 12, 5, -3 }, new[] { XamlHelpers.ParseInt("12, 34"), XamlHelpers.ParseInt("5-7"), XamlHelpers.ParseInt("x=-3") });
        }

        [WpfFact]
        public void GeneratorWritesTheLayoutsButtonsAndHitGeometries()
        {
            // The layout without its images: one plain background stands in for them.
            Directory.CreateDirectory(Path.Combine(Temp, _name));
            File.Copy(Layout, Path.Combine(Path.Combine(Temp, _name), "Remote.xml"));

            // Reads Temp/_name/Remote.xml and writes Skin.xaml and an Images folder beside it.
            new XamlWPFGenerator(Temp).GenerateSkin(_name);

            XmlDocument skin = new XmlDocument();
            skin.Load(Path.Combine(Path.Combine(Temp, _name), "Skin.xaml"));
            XmlNamespaceManager ns = new XmlNamespaceManager(skin.NameTable);
            // Prefixes for the XAML, XAML-language and ObreVel.Controls namespaces, so the XPath
            // queries can match the generated elements.
            ns.AddNamespace("p", "http://schemas.microsoft.com/winfx/2006/xaml/presentation");
            ns.AddNamespace("x", "http://schemas.microsoft.com/winfx/2006/xaml");
            ns.AddNamespace("c", "clr-namespace:ObreVel.Controls;assembly=ObreVel");

            Assert.Equal(2, skin.SelectNodes("//p:Canvas", ns).Count);
            XmlNodeList buttons = skin.SelectNodes("//c:RemoteButton", ns);
            string[] ids = new string[buttons.Count];
            for (int i = 0; i < ids.Length; i++)
            {
                ids[i] = ((XmlElement)buttons[i]).GetAttribute("Id");
            }
            // Button ids in document order.
            Assert.Equal(new[] { "id.remote.power", "id.remote.channel.number", "id.remote.pad.1", "id.remote.channel.up" }, ids);
            XmlElement up = (XmlElement)skin.SelectSingleNode("//c:RemoteButton[@Id='id.remote.channel.up']", ns);
            Assert.Equal("33", up.GetAttribute("RemoteCommand"));
            Assert.Equal("PageUp", up.GetAttribute("ShortCut"));
            Assert.Equal("{StaticResource keyFont}", ((XmlElement)buttons[2]).GetAttribute("ForegroundStyle"));

            XmlNodeList geometries = skin.SelectNodes("/p:ResourceDictionary/p:GeometryGroup", ns);
            Assert.Equal(4, geometries.Count);
            // The x:Key attribute lives in the XAML-language namespace, so it is read with that
            // namespace.
            Assert.Equal("up", ((XmlElement)geometries[3]).GetAttribute("Key", "http://schemas.microsoft.com/winfx/2006/xaml"));
            Assert.Equal(2, geometries[3].ChildNodes.Count);

            // The native size is the extent of the layouts, and the background is saved once.
            Assert.NotNull(skin.SelectSingleNode("//p:Setter[@Property='Width' and @Value='120']", ns));
            Assert.NotNull(skin.SelectSingleNode("//p:Setter[@Property='Height' and @Value='90']", ns));
            Assert.Equal(1, skin.SelectNodes("//p:Image", ns).Count);
            // The single background image is written to the Images folder under a fixed name.
            Assert.True(File.Exists(Path.Combine(Path.Combine(Path.Combine(Temp, _name), "Images"), "_solidBackground.png")));
        }

        [WpfFact]
        public void DownloadedPackageIsInstalledWithItsSkin()
        {
            // The service serves the test layout as the remote's package content.
            AccountService service = new AccountService(Loopback.FreePort());
            service.RemoteLayoutFile = Layout;
            service.Start();
            try
            {
                ConfigSet configSet = new ConfigSet();
                configSet.ConfigSettings.ConfigSetUrl = service.ConfigSetUrl;
                // Update fetches the config set from the service, which supplies
                // RemotesDownloadURL.
                configSet.Update();

                // What RcDownloaderHelper.InitiateRemotesDownload hands the SDK's downloader.
                Directory.CreateDirectory(Temp);
                RCDownloaderSDK downloader = new RCDownloaderSDK();
                // Kept at -1 if the finish event never fires.
                int status = -1;
                ManualResetEvent finished = new ManualResetEvent(false);
                downloader.RemoteDownloadFinsihed += delegate(object sender, RCDownloaderEventArgsSDK e) { status = e.Status; finished.Set(); };
                downloader.PopulateRCParamsStrings(configSet.RemotesDownloadURL, Temp + "/RemotesDownload.log");
                downloader.PopulateRCInfo(_name, Temp, "TV", "Acme", Temp, false);
                downloader.StartDownload(null);
                Assert.True(finished.WaitOne(10000));
                // The event's status is an int, compared with the enum's value.
                Assert.Equal((int)DownloadStatus.RCDNWLD_STATUS_RC_INFO_FOUND, status);

                SkinGenerator generator = new SkinGenerator();
                generator.StartConversionThread();
                // Polls up to 100 times at 100 ms, about 10 seconds; the outcome is checked
                // through the installed files.
                for (int i = 0; i < 100 && generator.IsConversionThreadRunning(); i++)
                {
                    Thread.Sleep(100);
                }
            }
            finally
            {
                service.Stop();
            }

            // No .spr is left in Temp; the package exists only at its installed path.
            Assert.False(File.Exists(Path.Combine(Temp, _name + ".spr")));
            XmlDocument property = new XmlDocument();
            property.Load(PackageUtils.GetStreamFromPackage(Installed, new Uri("/Property.xml", UriKind.Relative), true));
            // CabVersion is the layout file's UTC last-write time formatted as yyyyMMddHHmmss.
            Assert.Equal(File.GetLastWriteTimeUtc(Layout).ToString("yyyyMMddHHmmss"), property.GetElementsByTagName("CabVersion")[0].Attributes[0].Value);
            string skin = new StreamReader(CurrPackage.GetStreamFromPackage(new Uri("/" + _name + "/Skin.xaml", UriKind.Relative))).ReadToEnd();
            // In the skin's text the image path uses doubled backslashes, as the escaped literal
            // shows.
            Assert.Contains("Source=Remotes\\\\" + _name + "\\\\Images\\\\pad1.png", skin);
            Assert.NotNull(CurrPackage.GetStreamFromPackage(new Uri("/" + _name + "/Images/pad1.png", UriKind.Relative)));
        }
    }
}
