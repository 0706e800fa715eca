namespace ObreVel.Core
{
    using System.Collections.ObjectModel;

    /// <summary>
    /// RemotesListObserver
    /// </summary>
    public class RemotesListObserver : ObservableCollection<string>
    {
    }
}
