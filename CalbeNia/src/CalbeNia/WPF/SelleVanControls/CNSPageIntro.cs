/*
 * Intro page type with no behaviour beyond CNSPageBase; its template override only calls the base.
 */
using System.Windows;

namespace CalbeNia.WPF.SelleVanControls
{
    public class CNSPageIntro : CNSPageBase
    {
        public CNSPageIntro()
            : base()
        {
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
        }
    }
}
