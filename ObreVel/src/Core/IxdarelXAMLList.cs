/*
 * Keeps an observable list of IxdarelXAML wrappers, reusing an existing wrapper for an Ixdarel
 * rather than adding a second one. Also refreshes every wrapper's properties and disposes them all
 * before emptying the list.
 */
using ObreVel.Utilities;
using System.Collections.ObjectModel;

namespace ObreVel.Core
{
    public class IxdarelXAMLList : ObservableCollection<IxdarelXAML>
    {
        public IxdarelXAMLList()
        {
        }

        public void DisposeManagedResources()
        {

            foreach (IxdarelXAML ixdarel in this)
                ixdarel.Dispose();

            Clear();
        }

        public bool IxdarelAutoUpdateProperties
        {
            get;
            set;
        }

        public IxdarelXAML AddBox(SlingSDK.Core.Ixdarel ixdarel)
        {
            // Linear search comparing with ==; a match returns the existing wrapper without
            // logging or adding.
            for (int index = 0; index < Count; index++)
            {
                if (this[index].Ixdarel == ixdarel)
                {
                    return this[index];
                }
            }
            Utils.TraceInformation("Ixdarel added {0}({1})", ixdarel.Alias, ixdarel.FinderId);
            IxdarelXAML boxXaml = new IxdarelXAML(ixdarel);
            Add(boxXaml);
            return boxXaml;
        }

        public void AllIxdarelUpdateProperties()
        {
            foreach (var item in this)
            {
                // An exception from one item is discarded, so the remaining items still update.
                try
                {
                    item.UpdateProperties();
                }
                catch { }
            }
        }
    }
}
