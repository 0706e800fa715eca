/*
 * Observable list of week days that the guide's day ruler binds to.
 */
using System.Collections.ObjectModel;

namespace ObreVel.Controls
{
    public class WeekDayCollection : System.Collections.ObjectModel.ObservableCollection<WeekDay>
    {
    }
}
