namespace ObreVel.Core
{
    /// <summary>
    /// How the video fills the player; ZoomMode steps through them in this order.
    /// </summary>
    public enum VideoZoom
    {
        None,
        Letterbox,
        Pillarbox,
        Windowbox,
        Anamorphic
    }
}
