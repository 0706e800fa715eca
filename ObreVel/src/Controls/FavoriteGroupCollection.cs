/*
 * Names an observable list of favourite groups, so bound views update as groups are added or
 * removed.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Collections.ObjectModel;

namespace ObreVel.Controls
{
    public class FavoriteGroupCollection : System.Collections.ObjectModel.ObservableCollection<FavoriteGroup>
    {

    }
}
