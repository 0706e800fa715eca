/*
 * An observable, change-notifying list of Non_EPG_Logo items with no added behaviour.
 */
using System.Collections.ObjectModel;

namespace ObreVel.Core
{
    public class Non_EPG_LogoCollection : ObservableCollection<Non_EPG_Logo>
    {        
        #region Constructors

        public Non_EPG_LogoCollection()
        { 
        }

        #endregion
    }
}
