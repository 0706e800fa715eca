/*
 * Holds the metadata of a clip cut from a playing stream as bindable dependency properties, and
 * starts its upload and registration with web services. UploadClip builds a ClipAndSlingService
 * from the configured URL and runs it on a time range of the given player. The service's progress
 * and completion events arrive off the UI thread and are marshalled through the Dispatcher into
 * Status and Progress. SendClipInformation creates a MyClips REST manager and posts the clip's
 * metadata; a successful reply replaces Guid with the id it carries. SendClipMetadata and
 * SendClipAsset do nothing until SendClipInformation has created that manager.
 */
using System.Windows;
using SlingSDK.WebServices;
using SlingSDK.Core;
using System;
using System.Web;


namespace ObreVel.Core
{
	public class Clip : DependencyObject
	{
		/// <summary>
		/// Parameterless delegate used to pass anonymous methods to Dispatcher.Invoke.
		/// </summary>
		private delegate void SimpleDelegate();

        /// <summary>
        /// Replaced with a new service on each UploadClip call, and handlers are attached to each
        /// new instance.
        /// </summary>
        private ClipAndSlingService _sybeTiaService;

        //MyClips
        ObreVel.ZenlaTor.MyClipsManagerRest _myClipsManager = null;

        public Clip()
        {
        }

        public static DependencyProperty PlayUrlProperty = DependencyProperty.Register("PlayUrl", typeof(string), typeof(Clip));
        public string PlayUrl
        {
            get
            {
                return (string)GetValue(PlayUrlProperty);
            }
            set
            {
                SetValue(PlayUrlProperty, value);
            }
        }

        public static DependencyProperty ThumbnailUrlProperty = DependencyProperty.Register("ThumbnailUrl", typeof(string), typeof(Clip));
        public string ThumbnailUrl
        {
            get
            {
                return (string)GetValue(ThumbnailUrlProperty);
            }
            set
            {
                SetValue(ThumbnailUrlProperty, value);
            }
        }

        /// <summary>
        /// The 320x240 bitmap is created once, at registration, and is the default Thumbnail for
        /// every Clip that does not set its own.
        /// </summary>
        public static DependencyProperty ThumbnailProperty = DependencyProperty.Register("Thumbnail", typeof(System.Drawing.Image), typeof(Clip), new PropertyMetadata(new System.Drawing.Bitmap(320, 240)));
        public System.Drawing.Image Thumbnail
        {
            get
            {
                return (System.Drawing.Image)GetValue(ThumbnailProperty);
            }
            set
            {
                SetValue(ThumbnailProperty, value);
            }
        }

        public static DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(Clip));
        public string Title
        {
            get
            {
                return (string)GetValue(TitleProperty);
            }
            set
            {
                SetValue(TitleProperty, value);
            }
        }

        public static DependencyProperty TagsProperty = DependencyProperty.Register("Tags", typeof(string), typeof(Clip));
        public string Tags
        {
            get
            {
                return (string)GetValue(TagsProperty);
            }
            set
            {
                SetValue(TagsProperty, value);
            }
        }

        public static DependencyProperty DescriptionProperty = DependencyProperty.Register("Description", typeof(string), typeof(Clip));
        public string Description
        {
            get
            {
                return (string)GetValue(DescriptionProperty);
            }
            set
            {
                SetValue(DescriptionProperty, value);
            }
        }


        public static DependencyProperty StatusProperty = DependencyProperty.Register("Status", typeof(string), typeof(Clip));
        public string Status
        {
            get
            {
                return (string)GetValue(StatusProperty);
            }
            set
            {
                SetValue(StatusProperty, value);
            }
        }


        /// <summary>
        /// Percentage of the running operation, starting at 0 and set from each progress event.
        /// </summary>
        public static DependencyProperty ProgressProperty = DependencyProperty.Register("Progress", typeof(int), typeof(Clip), new UIPropertyMetadata(0));
        public int Progress
        {
            get
            {
                return (int)GetValue(ProgressProperty);
            }
            set
            {
                SetValue(ProgressProperty, value);
            }
        }

        /// <summary>
        /// Backing field for Guid; null means no id has been assigned or generated yet.
        /// </summary>
        private string _guid = null;
        public string Guid
        {
            get
            {
                // The first read with no id generates a random GUID string and keeps it, so later
                // reads return the same value until the setter or the metadata reply replaces it.
                _guid = (_guid == null) ? System.Guid.NewGuid().ToString() : _guid;
                return _guid;
            }
            set
            {
                _guid = value;
            }
        }

        internal void UploadClip(SlingSDK.Core.Player player, TimeSpan min, TimeSpan max)
        {
            // Get the Config Set Url
            ConfigSet myConfigSet = Application.Current.TryFindResource("ConfigSet") as ConfigSet;
            // Without the ConfigSet resource, a fresh ConfigSettings supplies the URL; new Uri
            // throws when that URL is null or not a valid absolute URI.
            string myConfigSetUrl = (myConfigSet != null ? myConfigSet.ConfigSettings : new ConfigSettings()).ConfigSetUrl;
            _sybeTiaService = new ClipAndSlingService(new Uri(myConfigSetUrl));
            // Handlers are attached before Execute so that progress and completion events from
            // this run reach the clip.
            _sybeTiaService.OperationCompleted += new ClipAndSlingService.OperationCompletedEventHandler(_sybeTiaService_OperationCompleted);
            _sybeTiaService.OperationInProgress += new ClipAndSlingService.OperationInProgressEventHandler(_sybeTiaService_OperationInProgress);
            // The clip spans min to max on the player's timeline and carries the current Title and
            // Thumbnail.
            _sybeTiaService.Execute(player, min, max, Title, Thumbnail);
        }


        internal void SendClipInformation()
        {
            ConfigSet myConfigSet = Application.Current.TryFindResource("ConfigSet") as ConfigSet;

            // Without the ConfigSet resource, no manager is created and nothing is sent.
            if (myConfigSet != null)
            {
                // MyClips setup: the config set's MyClips/base_url, or the given address when it names none
                string clipsUrl = myConfigSet.GetStringURL("MyClips", "base_url") ?? "http://int.clips.example";
                _myClipsManager = new ObreVel.ZenlaTor.MyClipsManagerRest();
                _myClipsManager.Url = clipsUrl;

                // Send clip metadata
                SendClipMetadata();

                _myClipsManager.Url = clipsUrl;
            }

        }

        /// <summary>
        /// Does nothing when no manager exists. Otherwise it reads the user and session ids from
        /// the PrivoLor resource and passes this clip itself as the metadata to
        /// AddClipMetadataAsync.
        /// </summary>
        private string SendClipMetadata()
        {
            string newClipId = "";
            if (_myClipsManager != null)
            {
                PrivoLor account = (Application.Current.FindResource("PrivoLor") as PrivoLor);
                try
                {
                    string sessionId = account.SessionId;
                    string userId = account.UserId;

                    ObreVel.ZenlaTor.AddClipMetadataCompletedHandler addClipMetadataCompletedHandler = delegate(object sender, ObreVel.ZenlaTor.AddClipMetadataResult arg)
                    {
                        // Only an Ok result is handled; any other error code leaves Guid
                        // unchanged.
                        if (arg.ErrorCode == ObreVel.ZenlaTor.ResultCode.Ok)
                        {
                            // The completion handler may run off the UI thread, so the assignment
                            // is marshalled onto the Dispatcher that owns this DependencyObject.
                            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (SimpleDelegate)delegate()
                            {
                                newClipId = arg.Data;
                                // The server-assigned id replaces any locally generated GUID, so a
                                // later SendClipAsset uploads under that id.
                                Guid = newClipId;
                                Utilities.Utils.TraceInformation("New clip Id is received " + newClipId);
                            });
                        }
                    };

                    Utilities.Utils.TraceInformation("Clip metadata has been sent: "+ newClipId);
                    _myClipsManager.AddClipMetadataAsync(userId, sessionId, this, addClipMetadataCompletedHandler);
                }
                catch (Exception)
                {
                }
            }
            return newClipId;
        }

        /// <summary>
        /// Uploads the file at filePath as the clip's asset under the current Guid and session.
        /// Like SendClipMetadata, it needs the manager created by SendClipInformation, and
        /// exceptions raised while starting the upload are caught and dropped.
        /// </summary>
        private void SendClipAsset(string filePath)
        {
            if (_myClipsManager != null)
            {
                PrivoLor account = (Application.Current.FindResource("PrivoLor") as PrivoLor);
                try
                {
                    string sessionId = account.SessionId;

                    ObreVel.ZenlaTor.RequestCompletedHandler addClipAssetCompletedHandler = delegate(object sender, ObreVel.ZenlaTor.GetRequestResult arg)
                    {
                        // Only Ok results are traced; other error codes produce no trace.
                        if (arg.ErrorCode == ObreVel.ZenlaTor.ResultCode.Ok)
                        {
                            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (SimpleDelegate)delegate()
                            {
                                Utilities.Utils.TraceInformation("Sending clip asset completed with error code: " + arg.ErrorCode);                                
                            });
                        }
                    };

                    Utilities.Utils.TraceInformation("Sending clip asset...");
                    _myClipsManager.AddClipAssetAsync(sessionId, this.Guid, filePath, addClipAssetCompletedHandler);
                }
                catch (Exception)
                {
                }
            }

        }


        // Event handler for progress bar updates
        private void _sybeTiaService_OperationInProgress(ClipAndSlingService sender, ClipAndSlingService.OperationInProgressEventArgs args)
        {
            // Call back into the UI context since we are working with a different thread here.
            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (SimpleDelegate)delegate()
            {
                // Invoke is synchronous, so the service's thread waits until Status and Progress
                // are set.
                UpdateProgressStatus(args);
            });
        }

        private void UpdateProgressStatus(ClipAndSlingService.OperationInProgressEventArgs args)
        {
            #region AddClipStateToProgressBar
            // Each listed status maps to a fixed English label; an unlisted value leaves the
            // previous Status.
            switch (args.CurrentStatus)
            {
                case ClipAndSlingService.Status.CLIPPING:
                    Status = "Clipping";
                    break;

                case ClipAndSlingService.Status.IDLE:
                    Status = "Idle";
                    break;

                case ClipAndSlingService.Status.TRANSCODING:
                    Status = "Transcoding";
                    break;

                case ClipAndSlingService.Status.UPLOADING:
                    Status = "Uploading";
                    break;

                case ClipAndSlingService.Status.WIO:
                    Status = "WIO";
                    break;

                default:
                    break;
            }
            #endregion

            // Progress is set on every event, whatever the status.
            Progress = args.CompletionPercentage;
        }

        private void _sybeTiaService_OperationCompleted(ClipAndSlingService sender, SlingSDK.Evolution.OperationCompletedEventArgs args)
        {
            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (SimpleDelegate)delegate()
            {
                UpdateOperationCompleted(args);
            });
        }

        private void UpdateOperationCompleted(SlingSDK.Evolution.OperationCompletedEventArgs args)
        {
            // Maps the completion result to Status. Progress is not touched here, so it keeps the
            // last percentage reported.
            switch (args.Status)
            {
                case SlingSDK.Evolution.OperationCompletedEventArgs.CompletionStatus.COMPLETION_STATUS_CANCELED:
                    Status = "Aborted";
                    break;
                case SlingSDK.Evolution.OperationCompletedEventArgs.CompletionStatus.COMPLETION_STATUS_FAILED:
                    Status = "Failed";
                    break;
                case SlingSDK.Evolution.OperationCompletedEventArgs.CompletionStatus.COMPLETION_STATUS_SUCCEEDED:
                    Status = "Succeeded";
                    break;
                // Any other completion value leaves Status unchanged.
                default:
                    break;
            }
        }
    }
}
