using System.Windows;
using System.Windows.Controls;
using SMBridge.Shared.Playback;

namespace ObreVel.Controls
{
    public class PlaybackStatistics : UserControl
    {
        public PlaybackStatistics()
        {
        }
    }
}
