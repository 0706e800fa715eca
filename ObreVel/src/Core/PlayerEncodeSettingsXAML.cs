using System.Windows;
using SlingSDK.Core;

namespace ObreVel.Core
{
    /// <summary>
    /// The user's video encoding choice, kept in SelleVanSettings and applied to the player's
    /// stream. By default both resolutions are 512, the device's own adaptive encoding.
    /// </summary>
    public class PlayerEncodeSettingsXAML : DependencyObject
    {
        public PlayerEncodeSettingsXAML()
        {
            VideoResolutionLocal = StreamVideoResolution.Video640x240;
            VideoResolutionInternet = StreamVideoResolution.Video640x240;
        }

        public bool IsManual { get; set; }
        public StreamVideoResolution VideoResolutionLocal { get; set; }
        public StreamVideoResolution VideoResolutionInternet { get; set; }
        public StreamVideoResolution VideoResolutionManual { get; set; }
        public int EncodeProfile { get; set; }
        public int FrameRate { get; set; }
        public int VideoBitrate { get; set; }
        public int FrameInterval { get; set; }
        public int VideoSmoothness { get; set; }
        public int AudioBitrate { get; set; }
    }
}
