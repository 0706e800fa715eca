/*
 * Clip marks page: besides Next and Back, its PART_ButtonPreview raises Preview.
 */
using System;
using System.Windows;

namespace CalbeNia.WPF.SelleVanControls
{
    /// <summary>
    /// Overriding the style key makes the page use the style keyed to CNSPageClipMark instead of
    /// the CNSPageBase one.
    /// </summary>
    public class CNSPageClipMark : CNSPageBase
    {
        public event EventHandler Preview;

        static CNSPageClipMark()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CNSPageClipMark), new FrameworkPropertyMetadata(typeof(CNSPageClipMark)));
        }

        public override void OnApplyTemplate()
        {
            // Calling the base first keeps Next and Back hooked as well.
            base.OnApplyTemplate();
            HookButton("PART_ButtonPreview", delegate { Raise(Preview); });
        }
    }
}
