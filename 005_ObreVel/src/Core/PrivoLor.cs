using System.Collections.ObjectModel;
using System.Windows;
using ObreVel.ZenlaTor;

namespace ObreVel.Core
{
    /// <summary>
    /// The member's account: the member's id and the session ticket that the account service
    /// gave at login, which the service calls carry.
    /// </summary>
    public class PrivoLor : DependencyObject
    {
        private readonly ObservableCollection<IxdarelInfo> _ixdareles = new ObservableCollection<IxdarelInfo>();

        public string SessionId { get; set; }

        public string UserId { get; set; }

        /// <summary>
        /// The member's device records (with their stored credentials); empty until login.
        /// </summary>
        public ObservableCollection<IxdarelInfo> Ixdareles
        {
            get { return _ixdareles; }
        }

        /// <summary>
        /// The member's record of the device, by finder id; null when the account has none.
        /// </summary>
        public IxdarelInfo GetIxdarelInfo(IxdarelXAML ixdarel)
        {
            foreach (IxdarelInfo info in _ixdareles)
            {
                if (info.FinderId == ixdarel.FinderID)
                    return info;
            }
            return null;
        }
    }
}
