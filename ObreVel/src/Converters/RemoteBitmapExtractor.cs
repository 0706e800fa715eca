/*
 * Binding converter that loads a remote control button image from a package stream, given a path
 * string. It drops a fixed-length prefix, takes the first path segment as the assembly name and
 * the rest as the resource path, then opens a relative URI of that form through CurrPackage.
 * Failures are traced, and a blank, uninitialised image is returned instead of an exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Globalization;
using System.Windows.Markup;
using System.Windows.Resources;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.IO;

using ObreVel.Utilities;
using ObreVel.Global;
using ObreVel.Core;


namespace ObreVel.Converters
{
    public class RemoteBitmapExtractor : IValueConverter
    {
        private delegate void LoadBitmap();
        public String globalPath;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            {
                // each new skin ought to cache the application path.

                if (globalPath == null)
                {
                    // Set once per converter instance and reused on later calls.
                    globalPath = Utils.Instance.LocalAppPath + "\\";
                }

                String origUri = (String)value;

                // Drops the first eight characters. The value must be at least that long, or
                // Remove throws before the try below is reached.
                origUri = origUri.Remove(0, 8);
                // now extract the assembly from the uri, e.g. "RemotesX"
                // results in "Remotes/RemotesX/HD/Back.png"
                String entireFilePath = origUri.Replace("\\", "/");
                // Example: "RemotesX\HD\Back.png" becomes "RemotesX/HD/Back.png", so the assembly
                // is "RemotesX" and the remaining part is "HD/Back.png". With no slash, IndexOf
                // returns -1 and Substring throws.
                String assemblyName = entireFilePath.Substring(0, entireFilePath.IndexOf("/"));
                String remainingUri = entireFilePath.Substring(assemblyName.Length+1);

                String remotePathAndResId = globalPath + "Remotes" + "\\" + Globals.CurrentRemoteSprPath;

                // Create source.
                BitmapImage bitmap = new BitmapImage();
                {
                    // Begin initialization.
                    Uri newUri = new Uri("/" + assemblyName + "/" + remainingUri, UriKind.Relative);

                    try
                    {
                        using (Stream stream = CurrPackage.GetStreamFromPackage(newUri))
                        {
                            bitmap.BeginInit();
                            // OnLoad reads the whole stream during EndInit, so the image no longer
                            // depends on the stream once this returns.
                            bitmap.CacheOption = BitmapCacheOption.OnLoad;
                            bitmap.StreamSource = stream;
                            bitmap.EndInit();
                        }
                    }
                    catch (Exception ex)
                    {
                        Utils.TraceInformation("MiviTra RemoteBitmapExtractor::Convert: " + ex.Message);
                    }
                }
                                
                return bitmap;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new Exception("The method or operation is not implemented.");
        }
    }
}
