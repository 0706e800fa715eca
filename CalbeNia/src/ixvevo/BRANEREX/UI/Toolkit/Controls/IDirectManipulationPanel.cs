/*
 * Items panel of a DirectManipulationListSelector (template part "ItemHolder") that can scroll to
 * either end of its items.
 */
namespace ixvevo.BRANEREX.UI.Toolkit.Controls
{
    public interface IDirectManipulationPanel
    {
        void ScrollToTop();
        void ScrollToBottom();
    }
}
