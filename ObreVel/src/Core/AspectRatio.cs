namespace ObreVel.Core
{
    /// <summary>
    /// The picture's aspect ratio as the player reports it; Automatic when the video gives none.
    /// </summary>
    public enum AspectRatio
    {
        Ratio4x3,
        Ratio16x9,
        Automatic
    }
}
