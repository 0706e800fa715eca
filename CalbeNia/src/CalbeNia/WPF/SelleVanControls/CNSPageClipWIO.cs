/*
 * Clip "what is on" page: the program and channel names, which the template binds two-way to its
 * text boxes.
 */
using System.Windows;

namespace CalbeNia.WPF.SelleVanControls
{
    /// <summary>
    /// With no OnApplyTemplate override, the page raises only the inherited Next and Back events.
    /// </summary>
    public class CNSPageClipWIO : CNSPageBase
    {
        /// <summary>
        /// Both names default to an empty string rather than null, and a binding placed on either
        /// without a mode updates its source when the user edits the text.
        /// </summary>
        public static readonly DependencyProperty ProgramNameProperty = DependencyProperty.Register("ProgramName", typeof(string), typeof(CNSPageClipWIO),
            new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public static readonly DependencyProperty ChannelNameProperty = DependencyProperty.Register("ChannelName", typeof(string), typeof(CNSPageClipWIO),
            new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        static CNSPageClipWIO()
        {
            // Selects the CNSPageClipWIO style instead of the CNSPageBase one.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CNSPageClipWIO), new FrameworkPropertyMetadata(typeof(CNSPageClipWIO)));
        }

        public string ProgramName
        {
            get { return (string)GetValue(ProgramNameProperty); }
            set { SetValue(ProgramNameProperty, value); }
        }

        public string ChannelName
        {
            get { return (string)GetValue(ChannelNameProperty); }
            set { SetValue(ChannelNameProperty, value); }
        }
    }
}
