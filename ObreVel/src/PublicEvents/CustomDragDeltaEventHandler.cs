/*
 * The handler of PageSystemPanel's routed ThumbDragDelta event: the window is moved by the drag
 * offsets the event carries.
 */
namespace ObreVel.PublicEvents
{
    public delegate void CustomDragDeltaEventHandler(object sender, CustomDragDeltaEventArgs e);
}
