/*
 * Builds the default remote bundle. Every encrypted layout source in the SDK's Remotes folder is
 * decrypted into memory and opened as a package, and its parts are copied into a new Default.spr
 * package. The finished package is then encrypted into Default.spr3 beside it. The per-source work
 * runs through AddInfoToPackage, which hands each part to AddPartToPackage for renaming and
 * filtering. Missing source files are skipped, and a source that fails to open or copy stops
 * adding parts without halting the build.
 */
using System;
using System.IO;
using System.IO.Packaging;
using System.Windows;
using ObreVel.Utilities;

namespace ObreVel.DefaultRemote
{
    /// <summary>
    /// This util will generate default remote package
    /// </summary>
    class DefaultRemoteGen
    {
        public static void GenerateDefaultRemotePackage()
        {
            String outputDirectory = Utils.Instance.SDKPath+ "\\Remotes\\";

            // FileMode.Create replaces any earlier Default.spr, so each run starts from an empty
            // package.
            Package destPackage = Package.Open(outputDirectory + "Default.spr", FileMode.Create);

            AddInfoToPackage(outputDirectory + "Keypad.rcx.enc", destPackage);
            AddInfoToPackage(outputDirectory + "DVD.rcx.enc", destPackage);
            AddInfoToPackage(outputDirectory + "NTL.rcx.enc", destPackage);
            AddInfoToPackage(outputDirectory + "PVR_VCR.rcx.enc", destPackage);
            AddInfoToPackage(outputDirectory + "SMTEST.rcx.enc", destPackage);
            AddInfoToPackage(outputDirectory + "STB.rcx.enc", destPackage);
            // From the database source only the part at /Default.spr/Remote.xml is taken, not all
            // of its parts.
            AddInfoToPackage(outputDirectory + "remotes.dbx.enc", destPackage, "/Default.spr/Remote.xml");

            // Closing flushes the package to disk and releases the file. This must happen before
            // the file is reopened below for encryption.
            destPackage.Close();

            string DefaultSpr3Path = outputDirectory + @"//Default.spr3";

            Stream inStream = new FileStream(outputDirectory + "Default.spr", FileMode.Open);
            Stream outStream = new FileStream(DefaultSpr3Path, FileMode.Create);

            // save as encrypted
            CryptoMemoryStream.EncryptStream(inStream, outStream, "<remote-package-password>");
            inStream.Close();
            outStream.Close();
        }

        /// <summary>
        /// Adds device definitions to default spr3
        /// </summary>
        /// <param name="sourcePackage">Package from which we addgin device data to default spr</param>
        /// <param name="destPackage">Target skin</param>
        public static void AddInfoToPackage(String sourcePackage, Package destPackage)
        {
            // A source file that does not exist is skipped silently, and the bundle is built
            // without it.
            if (!File.Exists(sourcePackage))
                return;

            FileStream fileIn = new FileStream(sourcePackage, FileMode.Open);

            MemoryStream memStream = new MemoryStream();
            Package source = null;

            // decrypt remote encode files into memory stream
            CryptoMemoryStream.DecryptStream(fileIn, memStream, "<remote-package-password>");

            try
            {
                source = Package.Open(memStream);

                PackagePartCollection sourceParts = source.GetParts();
                foreach (PackagePart part in sourceParts)
                {
                    // The file name minus its last extension, such as "Keypad.rcx" from
                    // Keypad.rcx.enc, is passed as the prefix; AddPartToPackage strips one more
                    // extension.
                    AddPartToPackage(part, destPackage, Path.GetFileNameWithoutExtension(sourcePackage));
                }

                source.Close();
            }
            catch (Exception)
            {
            }
        }

        public static void AddInfoToPackage(String sourcePackage, Package destPackage, String partName)
        {
            if (!File.Exists(sourcePackage))
                return;

            FileStream fileIn = new FileStream(sourcePackage, FileMode.Open);

            MemoryStream memStream = new MemoryStream();
            Package source = null;

            // decrypt remote encode files into memory stream
            CryptoMemoryStream.DecryptStream(fileIn, memStream, "<remote-package-password>");

            try
            {
                source = Package.Open(memStream);
                // Package.GetPart throws when no part has this URI. The catch below then absorbs
                // it, and nothing from this source is copied.
                PackagePart sourcePart = source.GetPart(new Uri(partName, UriKind.Relative));
                if (sourcePart != null)
                {
                    AddPartToPackage(sourcePart, destPackage, Path.GetFileNameWithoutExtension(sourcePackage));
                }

                source.Close();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Copies one part under a new name. .xml parts go to the package root by file name alone;
        /// .xaml parts keep their path under a folder named by the prefix; .png parts get the same
        /// prefixed path as image/png parts; any other extension is dropped. For example,
        /// /Layout.xaml from Keypad.rcx.enc becomes /Keypad/Layout.xaml, while
        /// /Default.spr/Remote.xml becomes /Remote.xml. A part that maps to a name already present
        /// makes CreatePart throw, and the caller's catch absorbs that.
        /// </summary>
        public static void AddPartToPackage(PackagePart part, Package package, string prefixName)
        {
            if (package == null)
                return;

            String fileName = Path.GetFileName(part.Uri.ToString());
            prefixName = Path.GetFileNameWithoutExtension(prefixName);
            String partUri = "/" + prefixName + part.Uri.ToString();
            String fileExtension = Path.GetExtension(fileName);

            if (fileExtension == ".xml" || fileExtension == ".xaml")
            {
                String partPath = partUri;
                if (fileExtension == ".xml")
                    partPath = "/" + fileName;

                PackagePart outputPart = package.CreatePart(new Uri(partPath, UriKind.Relative), System.Net.Mime.MediaTypeNames.Text.Xml);
                PackageUtils.CopyStream(outputPart.GetStream(), part.GetStream());
            }
            else if (fileExtension == ".png")
            {
                // CreatePartUri turns the prefixed string into a valid part URI, as CreatePart
                // requires.
                Uri partUriResource = PackUriHelper.CreatePartUri(new Uri(partUri, UriKind.Relative));
                PackagePart outputPart = package.CreatePart(partUriResource, "image/png");
                PackageUtils.CopyStream(outputPart.GetStream(), part.GetStream());
            }
        }
    }
}
