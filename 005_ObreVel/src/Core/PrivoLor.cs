using System.Windows;

namespace ObreVel.Core
{
    /// <summary>
    /// The member's account: the member's id and the session ticket that the account service
    /// gave at login, which the service calls carry.
    /// </summary>
    public class PrivoLor : DependencyObject
    {
        public string SessionId { get; set; }

        public string UserId { get; set; }
    }
}
