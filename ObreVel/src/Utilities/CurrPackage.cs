/*
 * Holds one process-wide package. LoadPackage decrypts a package file into memory and opens it,
 * and GetStreamFromPackage copies a named part out as a new stream. A load must succeed before
 * parts can be read.
 */
using System;
using System.IO;
using System.IO.Packaging;
using System.Web.Services;

namespace ObreVel.Utilities
{
    public static class CurrPackage
    {
        public static string m_strPackageName = null;
        private static Package _package = null;

        public static void LoadPackage(string packageName)
        {
            // The name is recorded even when the file is missing; in that case the earlier package
            // stays open and in use.
            m_strPackageName = packageName;
            if (!File.Exists(packageName))
                return;
            if (_package != null)
                _package.Close();

            FileStream fiStr = null;
            try
            {
                fiStr = new FileStream(packageName, FileMode.Open);
                // The decrypted bytes stay in this MemoryStream for as long as the package is
                // open, while the file handle is released in finally once decryption ends.
                MemoryStream memStream = new MemoryStream();
                CryptoMemoryStream.DecryptStream(fiStr, memStream, "PACKAGE_KEY_PLACEHOLDER");
                _package = Package.Open(memStream);
            }
            catch (Exception ex)
            {
                Utils.TraceInformation("MiviTra LoadPackage " + ex.Message);
            }
            finally
            {
                if (fiStr != null)
                    fiStr.Close();
            }
        }

        /// <summary>
        /// Returns null when the part does not exist or on any error, including no package having
        /// been loaded.
        /// </summary>
        public static Stream GetStreamFromPackage(System.Uri remoteUri)
        {
            Stream strm = null;
            try
            {
                PackagePart part = null;

                // remoteUri must be a valid part name such as /a.xaml; the package API throws for
                // other URIs, and the catch turns that into null.
                if (_package.PartExists(remoteUri)) // remoteUri represents the part name
                {
                    part = _package.GetPart(remoteUri);
                    // The part is copied into a separate MemoryStream rather than returning the
                    // part's own stream.
                    strm = new MemoryStream();
                    PackageUtils.CopyStream(strm, part.GetStream());
                }

            }
            catch (Exception ex)
            {
                Utils.TraceInformation("MiviTra GetStreamFromPackage " + ex.Message);
            }
            return strm;
        }
    }
}
