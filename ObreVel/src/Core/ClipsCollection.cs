/*
 * Holds Clip items in a list that notifies listeners whenever its contents change.
 */
using System.Collections.ObjectModel;

namespace ObreVel.Core
{
    public class ClipsCollection : ObservableCollection<Clip>
    {
        public ClipsCollection()
        {
        }
    }
}
