/*
 * Caches remote logo images on disk and exposes the local file as CachedUri once it is available.
 * Setting BaseUri takes the file name after the last "%2f" and checks that it stays inside the
 * EPGLogosCaching folder under Utils.Instance.GetLocationPath. It then either points CachedUri at
 * an existing file or starts one asynchronous download per name. When a download is written to
 * disk, the static ImageLoaded delegate is dispatched to the UI thread, and every loaded instance
 * whose name matches updates CachedUri.
 */
using System.Windows;
using System.IO;
using ObreVel.Pages;
using System.Net;
using System.Collections.Generic;
using ObreVel.Utilities;

namespace ObreVel.Managers
{
    public class ImagesManager : PageBase
    {
        public delegate void ImageLoadedDelegate(string imageName);
        private static ImageLoadedDelegate s_imageLoaded;

        public static DependencyProperty BaseUriProperty;
        public static DependencyProperty CachedUriProperty;

        static ImagesManager()
        {
            BaseUriProperty = DependencyProperty.Register("BaseUri", typeof(string), typeof(ImagesManager), new FrameworkPropertyMetadata(new PropertyChangedCallback(BaseUriChangedCallback)));
            CachedUriProperty = DependencyProperty.Register("CachedUri", typeof(string), typeof(ImagesManager));

        }

        public ImagesManager()
        {
            // Listens only while in the tree, as the static event would keep every instance alive;
            // a logo that arrived meanwhile is taken from the cache when loaded again.
            Loaded += delegate
            {
                s_imageLoaded += new ImageLoadedDelegate(ImagesManager_ImageLoaded);
                if (BaseUri != null)
                    BaseUriChanged();
            };
            Unloaded += delegate { s_imageLoaded -= new ImageLoadedDelegate(ImagesManager_ImageLoaded); };
        }

        #region Public Properties

        /// <summary>
        /// Keyed by cached file name and never cleared, so each name is requested at most once per
        /// process, even when its download fails. Later instances showing the same logo wait for
        /// the shared notice instead.
        /// </summary>
        private static Dictionary<string, WebRequest> _imageDownloadRequests = new Dictionary<string, WebRequest>();

        public string BaseUri
        {
            get { return (string)GetValue(BaseUriProperty); }
            set { SetValue(BaseUriProperty, value); }
        }


        public string CachedUri
        {
            get { return (string)GetValue(CachedUriProperty); }
            set { SetValue(CachedUriProperty, value); }
        }


        public static event ImageLoadedDelegate ImageLoaded
        {
            add { s_imageLoaded += value; }
            remove { s_imageLoaded -= value; }
        }
        #endregion Public Properties

        void ImagesManager_ImageLoaded(string imageName)
        {
            if (imageName == _cachedImageName)
            {
                CachedUri = "file:\\" + Utils.Instance.GetLocationPath() + "\\EPGLogosCaching\\" + _cachedImageName;
            }
        }

        private void BaseUriChanged()
        {
            if (!Directory.Exists(Utils.Instance.GetLocationPath() + "\\EPGLogosCaching\\"))
            {
                Directory.CreateDirectory(Utils.Instance.GetLocationPath() + "\\EPGLogosCaching\\");
            }

            // The file name is the text after the last "%2f", the percent-encoded slash; a BaseUri
            // without one uses the whole string as the name.
            string[] imagePaths = BaseUri.Split(new string[] { "%2f" }, System.StringSplitOptions.None);
                _cachedImageName = imagePaths[imagePaths.Length - 1];

            if (!IsInCacheFolder(Utils.Instance.GetLocationPath() + "\\EPGLogosCaching\\", _cachedImageName))
            {
                return;
            }

            if (File.Exists(Utils.Instance.GetLocationPath() + "\\EPGLogosCaching\\" + _cachedImageName))
            {
                CachedUri = "file:\\" + Utils.Instance.GetLocationPath()+ "\\EPGLogosCaching\\" +  _cachedImageName;
                return;
            }

            if (!_imageDownloadRequests.ContainsKey(_cachedImageName))
            {
                _downloadRequest = WebRequest.Create(BaseUri);
                _downloadRequest.BeginGetResponse(new System.AsyncCallback(OnImageFileDownloadingFinished), this);
                _imageDownloadRequests.Add(_cachedImageName, _downloadRequest);
            }

        }

        void OnImageFileDownloadingFinished(System.IAsyncResult result)
        {
            try
            {

                // Runs as the asynchronous callback, off the UI thread. It uses the instance
                // fields _downloadRequest and _cachedImageName as they stand when it runs.
                WebResponse response = _downloadRequest.EndGetResponse(result);
                Stream responseStream = response.GetResponseStream();

                // FileMode.CreateNew throws if the file already exists. That, and any network or
                // write failure, is swallowed by the empty catch, so no notice is sent.
                FileStream fileStream = new FileStream(Utils.Instance.GetLocationPath() + "\\EPGLogosCaching\\" + _cachedImageName, FileMode.CreateNew);
                byte[] data = new byte[2000];
                int bytesRead;
                while ((bytesRead = responseStream.Read(data,0,2000)) > 0)
                {
                    fileStream.Write(data, 0, bytesRead);
                }
                fileStream.Flush();
                fileStream.Close();
                // Closing the response closes its stream and frees the connection.
                response.Close();

                // The handlers set dependency properties, so they run on the UI thread.
                if (s_imageLoaded != null)
                    Dispatcher.BeginInvoke(s_imageLoaded, _cachedImageName);
            }
            catch { }
        }

        private static bool IsInCacheFolder(string cacheFolder, string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
                return false;
            try
            {
                // Example: with the folder C:\app\EPGLogosCaching, "a.png" resolves to a path
                // whose directory equals the folder and passes. "..\a.png" or "sub\a.png" resolve
                // elsewhere and fail, and invalid path characters make GetFullPath throw and
                // return false.
                string folder = Path.GetFullPath(cacheFolder).TrimEnd('\\', '/');
                string fullPath = Path.GetFullPath(Path.Combine(folder, fileName));
                return string.Equals(Path.GetDirectoryName(fullPath), folder, System.StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
                return false;
            }
        }

        private static void BaseUriChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ImagesManager).BaseUriChanged();
        }

        private WebRequest _downloadRequest;
        private string _cachedImageName;
    }
}
