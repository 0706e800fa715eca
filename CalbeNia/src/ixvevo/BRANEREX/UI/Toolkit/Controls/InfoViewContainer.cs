/*
 * An item of a TouchScroller. The scroller drives its launch and push states and its insertion hints;
 * they are dependency properties so that an item style's triggers can animate them.
 */
using System.Windows;
using System.Windows.Controls;

namespace ixvevo.BRANEREX.UI.Toolkit.Controls
{
    public class InfoViewContainer : ContentControl
    {
        public enum LaunchStates
        {
            Launching,
            Receding,
            Launched,
            ReturnFromLaunch,
            ReturnFromRecede
        }

        public enum PushedLocations
        {
            PushedLeft,
            PushedRight,
            CenteredFromLeft,
            CenteredFromRight
        }

        /// <summary>
        /// An item starts at rest: back from a recede and centred, so none counts as launching.
        /// </summary>
        public static readonly DependencyProperty LaunchStateProperty = DependencyProperty.Register("LaunchState", typeof(LaunchStates), typeof(InfoViewContainer),
            new PropertyMetadata(LaunchStates.ReturnFromRecede));
        public static readonly DependencyProperty PushedLocationProperty = DependencyProperty.Register("PushedLocation", typeof(PushedLocations), typeof(InfoViewContainer),
            new PropertyMetadata(PushedLocations.CenteredFromLeft));
        public static readonly DependencyProperty ShowInsertionHintLeftProperty = DependencyProperty.Register("ShowInsertionHintLeft", typeof(bool), typeof(InfoViewContainer));
        public static readonly DependencyProperty ShowInsertionHintRightProperty = DependencyProperty.Register("ShowInsertionHintRight", typeof(bool), typeof(InfoViewContainer));

        private int _originalIndex;

        public LaunchStates LaunchState
        {
            get { return (LaunchStates)GetValue(LaunchStateProperty); }
            set { SetValue(LaunchStateProperty, value); }
        }

        public PushedLocations PushedLocation
        {
            get { return (PushedLocations)GetValue(PushedLocationProperty); }
            set { SetValue(PushedLocationProperty, value); }
        }

        public bool ShowInsertionHintLeft
        {
            get { return (bool)GetValue(ShowInsertionHintLeftProperty); }
            set { SetValue(ShowInsertionHintLeftProperty, value); }
        }

        public bool ShowInsertionHintRight
        {
            get { return (bool)GetValue(ShowInsertionHintRightProperty); }
            set { SetValue(ShowInsertionHintRightProperty, value); }
        }

        /// <summary>
        /// Position of the item among the scroller's items, kept up to date by its insert and remove.
        /// </summary>
        public int OriginalIndex
        {
            get { return _originalIndex; }
            set { _originalIndex = value; }
        }
    }
}
