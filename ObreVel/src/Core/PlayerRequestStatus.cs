namespace ObreVel.Core
{
    /// <summary>
    /// How a PlayerStruct request (open, play, stop, switch user) ended.
    /// </summary>
    public enum PlayerRequestStatus
    {
        Succeeded,
        Failed,
        Cancelled
    }
}
