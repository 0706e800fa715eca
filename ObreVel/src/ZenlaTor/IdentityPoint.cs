/*
 * Plain data holder that pairs a Ticket string with an Identity string and has no logic.
 */
namespace ObreVel.ZenlaTor
{
    using System.Windows;

    /// <summary>
    /// IdentityPoint
    /// </summary>
    public class IdentityPoint
    {
        #region Public fields
        public string Ticket;
        public string Identity;
        #endregion
    }
}
