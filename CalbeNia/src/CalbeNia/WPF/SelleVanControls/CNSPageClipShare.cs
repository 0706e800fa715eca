/*
 * Clip share page type with no behaviour beyond CNSPageBase; the assistant turns its Next into
 * CNSFinish and its Back into CNSSkip.
 */
namespace CalbeNia.WPF.SelleVanControls
{
    public class CNSPageClipShare : CNSPageBase
    {
    }
}
