/*
 * Outcome passed when a player request completes: either a plain status, or a failure that keeps
 * the underlying SBILRequestError, in which case Status is always Failed.
 */
using SlingSDK.Requests;

namespace ObreVel.Core
{
    public class PlayerRequestCompletedArgs
    {
        /// <summary>
        /// UnderlyingError stays null when only a status is given.
        /// </summary>
        internal PlayerRequestCompletedArgs(PlayerRequestStatus status)
        {
            this.Status = status;
        }
        internal PlayerRequestCompletedArgs(SBILRequestError error)
        {
            this.Status = PlayerRequestStatus.Failed;
            this.UnderlyingError = error;
        }

        public PlayerRequestStatus Status { get; private set; }

        public SBILRequestError UnderlyingError { get; private set; }
    }
}
