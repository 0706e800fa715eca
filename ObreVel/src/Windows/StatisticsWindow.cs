/*
 * The window that Alt+Shift+I toggles: the statistics of the video being watched. Its skin
 * template holds a PageStatistics page, whose PlaybackStatistics control takes and shows them.
 */
using System.Windows;

namespace ObreVel.Windows
{
    public class StatisticsWindow : Window
    {
    }
}
