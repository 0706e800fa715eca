/*
 * The properties of a device that its add and edit pages show (PageIxdarelProperties): its name,
 * the account it is logged in with and that account's password, whether the password is saved,
 * its finder id, and the address and port of a direct connection. Read takes them from a device
 * of the directory, Find looks up the device a new entry names (by finder id, else by address) and
 * Apply sets them on the device and, when the password is saved, on the device's record of the
 * member's account (PrivoLor). Remove takes a device out of the directory and the account.
 */
using ObreVel.Core;
using SlingSDK.Core;

namespace ObreVel.Pages
{
    public class IxdarelProperties
    {
        public string Alias { get; set; }

        public bool LoginAsAdministrator { get; set; }

        public bool SavePassword { get; set; }

        public string Password { get; set; }

        public string FinderID { get; set; }

        public string IPAddress { get; set; }

        public int Port { get; set; }

        public bool DirectConnection { get; set; }

        public static IxdarelProperties Read(IxdarelXAML ixdarel)
        {
            Ixdarel device = ixdarel.Ixdarel;
            IxdarelSession session = device.Session;

            IxdarelProperties properties = new IxdarelProperties();
            properties.Alias = device.Alias;
            properties.LoginAsAdministrator = session.UserAccountType == UserAccountType.Admin;
            properties.SavePassword = device.IsInProfile;
            properties.Password = session.UserPassword;
            properties.FinderID = ixdarel.FinderID;
            properties.IPAddress = session.DirectIpAddress;
            properties.Port = session.DirectPort;
            properties.DirectConnection = session.UseDirectConnection;
            return properties;
        }

        /// <summary>
        /// The device of the directory with this finder id or, with none given, at this address;
        /// null when the directory has no such device.
        /// </summary>
        public IxdarelXAML Find(SlingDirectoryXAML directory)
        {
            if (!string.IsNullOrEmpty(FinderID))
                return directory.GetIxdarel(FinderID);

            return directory.GetIxdarel(IPAddress, Port);
        }

        public void Apply(IxdarelXAML ixdarel, PrivoLor account)
        {
            Ixdarel device = ixdarel.Ixdarel;
            IxdarelSession session = device.Session;

            device.Alias = Alias;
            session.UserAccountType = LoginAsAdministrator ? UserAccountType.Admin : UserAccountType.Regular;
            session.UserPassword = Password;
            session.UseDirectConnection = DirectConnection;
            session.DirectIpAddress = IPAddress;
            session.DirectPort = Port;

            if (SavePassword)
            {
                // The device becomes one of the account's.
                device.IsInProfile = true;
                account.UpdateIxdarelInfo(ixdarel);
            }
        }

        public static void Remove(SlingDirectoryXAML directory, IxdarelXAML ixdarel, PrivoLor account)
        {
            account.RemoveIxdarelInfo(ixdarel);
            ixdarel.Ixdarel.IsInProfile = false;

            if (directory.SelectIxdarel == ixdarel)
                directory.ClearValue(SlingDirectoryXAML.SelectIxdarelProperty);
            for (int index = directory.IxdarelList.Count - 1; index >= 0; index--)
            {
                if (directory.IxdarelList[index] == ixdarel)
                    directory.IxdarelList.RemoveAt(index);
            }
            ixdarel.Dispose();
        }
    }
}
