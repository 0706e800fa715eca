/*
 * The rows of the device information page: a property's name and its value (Settings), kept in the
 * collection that the App resource "IxdarelInfoDataSource" provides and the page's list shows.
 */
using System.Collections.ObjectModel;

namespace ObreVel.Pages
{
    public class IxdarelInformation
    {
        public IxdarelInformation(string name, string settings)
        {
            Name = name;
            Settings = settings ?? "";
        }

        public string Name { get; private set; }

        public string Settings { get; private set; }
    }

    public class IxdarelInformationCollection : ObservableCollection<IxdarelInformation>
    {
    }
}
