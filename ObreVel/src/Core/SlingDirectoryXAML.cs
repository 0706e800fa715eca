/*
 * Keeps each directory's device list in step with the discovery results of one SDK core shared by
 * all directories. Each directory made is registered in a static list and subscribes to the core's
 * discovery event. Assigning SlingCore moves every registered directory from the old core to the
 * new one and resyncs its list at once. After each discovery round the handler reconciles the
 * list, refreshes properties when asked, and then re-raises the event with this directory as
 * sender. DisposeManagedResources unsubscribes the directory and takes it out of the static list.
 */
using System.Collections.Generic;
using System.Windows;
using SlingSDK.Core;
using SlingSDK.Requests;

namespace ObreVel.Core
{
    /// <summary>
    /// The device directory (App resource "IxdarelDirectory"). IxdarelList follows the LAN
    /// discovery of the SDK core: after each round the devices found are added, the lost ones
    /// removed, and DiscoveryFinished is raised. CurrentIxdarel is the device being watched,
    /// SelectIxdarel the one picked in the directory.
    /// </summary>
    public class SlingDirectoryXAML : DependencyObject
    {
        public delegate void DiscoveryFinishedEventHandler(SlingDirectoryXAML sender, RequestCompletedEventArgs e);

        public event DiscoveryFinishedEventHandler DiscoveryFinished;

        public static readonly DependencyProperty CurrentIxdarelProperty =
            DependencyProperty.Register("CurrentIxdarel", typeof(IxdarelXAML), typeof(SlingDirectoryXAML));

        public static readonly DependencyProperty SelectIxdarelProperty =
            DependencyProperty.Register("SelectIxdarel", typeof(IxdarelXAML), typeof(SlingDirectoryXAML));

        /// <summary>
        /// The directories made, which follow whichever core is set.
        /// </summary>
        private static readonly List<SlingDirectoryXAML> _directories = new List<SlingDirectoryXAML>();
        /// <summary>
        /// This is static and shared by every directory. While it is null, Attach does nothing and
        /// new lists stay empty until the setter assigns a core.
        /// </summary>
        private static SlingCore _slingCore;

        public SlingDirectoryXAML()
        {
            IxdarelList = new IxdarelXAMLList();
            _directories.Add(this);
            // A directory made after the core is set is filled here straight away. One made before
            // waits for the SlingCore setter.
            Attach(_slingCore);
        }

        /// <summary>
        /// The SDK core, one for the program (App.xaml.cs makes it from the SDK ini file).
        /// </summary>
        public static SlingCore SlingCore
        {
            get { return _slingCore; }
            set
            {
                // Each directory is unsubscribed from the old core first, so assigning the same
                // core again does not add the handler twice.
                foreach (SlingDirectoryXAML directory in _directories)
                    directory.Detach(_slingCore);

                _slingCore = value;

                // Attach also runs UpdateList, so the lists show the new core's devices without
                // waiting for a round. Assigning null leaves the lists as they were.
                foreach (SlingDirectoryXAML directory in _directories)
                    directory.Attach(_slingCore);
            }
        }

        public IxdarelXAMLList IxdarelList { get; private set; }

        public IxdarelXAML CurrentIxdarel
        {
            get { return (IxdarelXAML)GetValue(CurrentIxdarelProperty); }
            set { SetValue(CurrentIxdarelProperty, value); }
        }

        public IxdarelXAML SelectIxdarel
        {
            get { return (IxdarelXAML)GetValue(SelectIxdarelProperty); }
            set { SetValue(SelectIxdarelProperty, value); }
        }

        /// <summary>
        /// This is a linear search with ordinal == that returns the first match.
        /// </summary>
        public IxdarelXAML GetIxdarel(string finderId)
        {
            foreach (IxdarelXAML ixdarel in IxdarelList)
            {
                if (ixdarel.FinderID == finderId)
                    return ixdarel;
            }
            return null;
        }

        public IxdarelXAML GetIxdarel(string ipAddress, int port)
        {
            foreach (IxdarelXAML ixdarel in IxdarelList)
            {
                IxdarelSession session = ixdarel.Ixdarel.Session;
                // Both must match exactly. The same address with port 5002 does not match a search
                // for port 5001.
                if (session.DirectIpAddress == ipAddress && session.DirectPort == port)
                    return ixdarel;
            }
            return null;
        }

        public void DisposeManagedResources()
        {
            // Unsubscribing first means a later discovery round no longer touches a list being
            // disposed.
            Detach(_slingCore);
            _directories.RemoveAll(directory => directory == this);
            IxdarelList.DisposeManagedResources();
        }

        private void Attach(SlingCore core)
        {
            if (core == null)
                return;

            core.Ixdareles.DiscoveryFinished += Ixdareles_DiscoveryFinished;
            UpdateList(core.Ixdareles);
        }

        private void Detach(SlingCore core)
        {
            if (core != null)
                core.Ixdareles.DiscoveryFinished -= Ixdareles_DiscoveryFinished;
        }

        private void UpdateList(IxdarelCollection found)
        {
            // The loop walks backwards so that RemoveAt never shifts an index still to be visited.
            for (int index = IxdarelList.Count - 1; index >= 0; index--)
            {
                IxdarelXAML ixdarel = IxdarelList[index];
                if (!found.Contains(ixdarel.Ixdarel))
                {
                    IxdarelList.RemoveAt(index);
                    // An entry that discovery no longer reports is disposed by the directory once
                    // it is out of the list.
                    ixdarel.Dispose();
                }
            }

            foreach (Ixdarel ixdarel in found)
                IxdarelList.AddBox(ixdarel);
        }

        private void Ixdareles_DiscoveryFinished(object sender, RequestCompletedEventArgs e)
        {
            // The sender is cast to IxdarelCollection, which holds because the handler is only
            // subscribed on core.Ixdareles.
            UpdateList((IxdarelCollection)sender);

            if (IxdarelList.IxdarelAutoUpdateProperties)
                IxdarelList.AllIxdarelUpdateProperties();

            // The event is raised last, so handlers see the reconciled list and the updated
            // properties.
            if (DiscoveryFinished != null)
                DiscoveryFinished(this, e);
        }
    }
}
