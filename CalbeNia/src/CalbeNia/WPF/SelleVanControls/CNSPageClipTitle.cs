/*
 * Clip title page: the user's title, description and tags, which the template binds two-way to its
 * text boxes; PART_ButtonShare raises Share.
 */
using System;
using System.Windows;

namespace CalbeNia.WPF.SelleVanControls
{
    public class CNSPageClipTitle : CNSPageBase
    {
        /// <summary>
        /// The default is an empty string, so readers get "" rather than null before any input;
        /// BindsTwoWayByDefault makes a binding placed on this property, with no mode named, send
        /// the user's edits back to its source.
        /// </summary>
        public static readonly DependencyProperty ClipTitleProperty = DependencyProperty.Register("ClipTitle", typeof(string), typeof(CNSPageClipTitle),
            new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public static readonly DependencyProperty ClipDescriptionProperty = DependencyProperty.Register("ClipDescription", typeof(string), typeof(CNSPageClipTitle),
            new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public static readonly DependencyProperty ClipTagsProperty = DependencyProperty.Register("ClipTags", typeof(string), typeof(CNSPageClipTitle),
            new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public event EventHandler Share;

        static CNSPageClipTitle()
        {
            // Gives the page its own CNSPageClipTitle style instead of the CNSPageBase one.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CNSPageClipTitle), new FrameworkPropertyMetadata(typeof(CNSPageClipTitle)));
        }

        /// <summary>
        /// Bindings, styles and XAML set the value through the property system and bypass this
        /// wrapper, so logic added to the setter would not run for them.
        /// </summary>
        public string ClipTitle
        {
            get { return (string)GetValue(ClipTitleProperty); }
            set { SetValue(ClipTitleProperty, value); }
        }

        public string ClipDescription
        {
            get { return (string)GetValue(ClipDescriptionProperty); }
            set { SetValue(ClipDescriptionProperty, value); }
        }

        public string ClipTags
        {
            get { return (string)GetValue(ClipTagsProperty); }
            set { SetValue(ClipTagsProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            // Calling the base first keeps Next and Back hooked alongside Share.
            base.OnApplyTemplate();
            HookButton("PART_ButtonShare", delegate { Raise(Share); });
        }
    }
}
