/*
 * Turns the remote-control packages that the downloader left in the temp folder into installed
 * remotes, on a thread of its own that RcDownloaderHelper polls. Each downloaded package (an OPC
 * package with /Property.xml, /Remote.xml and /Images/<imgID>.png) is unpacked into a folder of
 * its name, XamlWPFGenerator writes its Skin.xaml there, and the folder is packed again, .xml parts
 * at the root and the skin and images under /<name>/, where RemoteBitmapExtractor looks for them.
 * The result is encrypted into <LocalAppPath>\Remotes\<name>.spr, the form CurrPackage reads.
 */
using System;
using System.IO;
using System.IO.Packaging;
using System.Threading;
using ObreVel.Utilities;

namespace ObreVel.RemoteDownload
{
    public class SkinGenerator
    {
        /// <summary>
        /// The key CurrPackage.LoadPackage decrypts installed packages with.
        /// </summary>
        private const string PACKAGE_KEY = "PACKAGE_KEY_PLACEHOLDER";

        private Thread _conversionThread;

        /// <summary>
        /// Starts converting what has been downloaded. While a conversion runs, nothing more is
        /// started: a package that arrives meanwhile is converted by the next call.
        /// </summary>
        public void StartConversionThread()
        {
            if (IsConversionThreadRunning())
            {
                return;
            }
            _conversionThread = new Thread(ConvertDownloadedRemotes);
            _conversionThread.IsBackground = true;
            _conversionThread.Start();
        }

        public bool IsConversionThreadRunning()
        {
            return _conversionThread != null && _conversionThread.IsAlive;
        }

        /// <summary>
        /// Installs every downloaded package; one that fails is traced and dropped, since the next
        /// download brings it again.
        /// </summary>
        private void ConvertDownloadedRemotes()
        {
            // The folders RcDownloaderHelper downloads to and reads installed versions from.
            string downloadFolder = Utils.Instance.LocalAppPath + "/Temp";
            string remotesFolder = Utils.Instance.LocalAppPath + "\\Remotes\\";
            if (!Directory.Exists(downloadFolder))
            {
                return;
            }
            Directory.CreateDirectory(remotesFolder);

            foreach (string package in Directory.GetFiles(downloadFolder, "*.spr"))
            {
                string name = Path.GetFileNameWithoutExtension(package);
                string folder = Path.Combine(downloadFolder, name);
                try
                {
                    Unpack(package, folder);
                    new RCXamlSkinGen.XamlWPFGenerator.XamlWPFGenerator(downloadFolder).GenerateSkin(name);
                    using (Stream packed = Pack(folder, name))
                    using (Stream installed = new FileStream(remotesFolder + name + ".spr", FileMode.Create))
                    {
                        CryptoMemoryStream.EncryptStream(packed, installed, PACKAGE_KEY);
                    }
                }
                catch (Exception e)
                {
                    Utils.TraceException(e);
                }
                File.Delete(package);
                if (Directory.Exists(folder))
                {
                    Directory.Delete(folder, true);
                }
            }
        }

        private static void Unpack(string package, string folder)
        {
            if (Directory.Exists(folder))
            {
                Directory.Delete(folder, true);
            }
            using (Package source = Package.Open(package, FileMode.Open, FileAccess.Read))
            {
                foreach (PackagePart part in source.GetParts())
                {
                    string path = Path.Combine(folder, Uri.UnescapeDataString(part.Uri.OriginalString).TrimStart('/'));
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    using (Stream input = part.GetStream(FileMode.Open, FileAccess.Read))
                    using (Stream output = File.Create(path))
                    {
                        PackageUtils.CopyStream(output, input);
                    }
                }
            }
        }

        /// <summary>
        /// Packs the folder the way DefaultRemoteGen lays out a remote package: /Remote.xml and
        /// /Property.xml at the root, /name/Skin.xaml and /name/Images/id.png below.
        /// </summary>
        private static Stream Pack(string folder, string name)
        {
            MemoryStream packed = new MemoryStream();
            using (Package package = Package.Open(packed, FileMode.Create))
            {
                foreach (string file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories))
                {
                    string relative = file.Substring(folder.Length + 1).Replace('\\', '/');
                    bool isXml = Path.GetExtension(file) == ".xml";
                    Uri partUri = PackUriHelper.CreatePartUri(new Uri(isXml ? Path.GetFileName(file) : name + "/" + relative, UriKind.Relative));
                    PackagePart part = package.CreatePart(partUri, Path.GetExtension(file) == ".png" ? "image/png" : System.Net.Mime.MediaTypeNames.Text.Xml);
                    using (Stream input = File.OpenRead(file))
                    using (Stream output = part.GetStream())
                    {
                        PackageUtils.CopyStream(output, input);
                    }
                }
            }
            return new MemoryStream(packed.ToArray());
        }
    }
}
