/*
 * Observable list of time cells that the guide's time ruler binds to.
 */
using System.Collections.ObjectModel;

namespace ObreVel.Controls
{
    public class TimeCellCollection : System.Collections.ObjectModel.ObservableCollection<TimeCell>
    {
    }

}
