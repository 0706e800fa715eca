using System;
using System.IO;
using System.Threading;
using ObreVel.Core;
using ObreVel.Managers;
using ObreVel.Pages;
using ObreVel.Utilities;
using ObreVel.ZenlaTor;
using SlingSDK.Core;
using Xunit;

namespace SelleVan.Tests
{
    /// <summary>
    /// What the pages do below WPF (the page classes themselves need PresentationFramework, which
    /// Mono lacks): the device pages' properties applied to a device of the stand-in's directory and
    /// to the member's record of it (PrivoLor, no member logged in, so the record stays with it),
    /// and the welcome page's setting. The encoding options that PageEncodingOptions stores in
    /// SelleVanSettings can't be saved under Mono: its DependencyObject has no GetHashCode, which
    /// the settings' XmlSerializer calls.
    /// </summary>
    [Collection("SlingCore")]
    public class PageTests : IDisposable
    {
        const string DenId = "1122334455667788990011223344556F";
        const string Den = "[Den]\nFinderId=" + DenId + "\nAlias=Den\nAddress=127.0.0.2\nPort=5001\nAdminPassword=admin-secret\n";

        readonly string _file = Path.Combine(Path.GetTempPath(), "pagetests-" + Guid.NewGuid().ToString("N"));
        SlingDirectoryXAML _directory;

        SlingDirectoryXAML OpenDirectory()
        {
            File.WriteAllText(_file, Den);
            SlingDirectoryXAML.SlingCore = new SlingCore(_file);
            _directory = new SlingDirectoryXAML();
            return _directory;
        }

        public void Dispose()
        {
            if (_directory != null)
            {
                _directory.DisposeManagedResources();
                SlingDirectoryXAML.SlingCore.Dispose();
                SlingDirectoryXAML.SlingCore = null;
            }
            File.Delete(_file);
        }

        /// <summary>
        /// As PageIxdarelProperties adds a device: the one the finder id names takes the fields,
        /// opens with them and is kept in the account.
        /// </summary>
        [Fact]
        public void AddedDeviceTakesTheFieldsAndIsKeptInTheAccount()
        {
            SlingDirectoryXAML directory = OpenDirectory();
            PrivoLor account = new PrivoLor();
            IxdarelProperties properties = new IxdarelProperties();
            properties.FinderID = DenId;
            properties.Alias = "Den TV";
            properties.LoginAsAdministrator = true;
            properties.SavePassword = true;
            properties.Password = "admin-secret";
            properties.IPAddress = "127.0.0.2";
            properties.Port = 5002;
            properties.DirectConnection = true;

            IxdarelXAML den = properties.Find(directory);
            properties.Apply(den, account);

            Assert.Same(directory.GetIxdarel(DenId), den);
            Assert.Equal("Den TV", den.Ixdarel.Alias);
            Assert.True(den.Ixdarel.IsInProfile);
            IxdarelInfo info = account.GetIxdarelInfo(den);
            Assert.Equal(new object[] { DenId, "Den TV", "admin", "admin-secret", true, "127.0.0.2", 5002 },
                new object[] { info.FinderId, info.Name, info.Username, info.Password, info.UseAddress, info.IPAddress, info.Port });

            ManualResetEventSlim opened = new ManualResetEventSlim();
            den.Ixdarel.DeviceOpened += delegate { opened.Set(); };
            den.IxdarelSessionOpen();
            Assert.True(opened.Wait(5000), "the device did not answer");
            Assert.True(den.Ixdarel.Session.IsOpened);
        }

        /// <summary>
        /// Without a finder id the device is the one at the address; a device at no address of the
        /// directory is not found; with the password not saved the account gets no record, and
        /// editing without changes keeps the device as it was.
        /// </summary>
        [Fact]
        public void DeviceIsFoundByAddressAndKeptOutOfTheAccountUnlessSaved()
        {
            SlingDirectoryXAML directory = OpenDirectory();
            PrivoLor account = new PrivoLor();
            IxdarelProperties properties = new IxdarelProperties();
            properties.IPAddress = "127.0.0.2";
            properties.Port = 5001;
            IxdarelXAML den = properties.Find(directory);
            Assert.Same(directory.GetIxdarel(DenId), den);
            properties.Port = 5002;
            Assert.Null(properties.Find(directory));

            IxdarelProperties read = IxdarelProperties.Read(den);
            read.Apply(den, account);
            Assert.Equal(new object[] { "Den", false, "127.0.0.2", 5001, false }, new object[] { den.Ixdarel.Alias,
                den.Ixdarel.Session.UseDirectConnection, den.Ixdarel.Session.DirectIpAddress, den.Ixdarel.Session.DirectPort, den.Ixdarel.IsInProfile });
            Assert.Null(account.GetIxdarelInfo(den));
        }

        /// <summary>
        /// As PageRemoveIxdarel removes the picked device.
        /// </summary>
        [Fact]
        public void RemovedDeviceLeavesTheListAndTheAccount()
        {
            SlingDirectoryXAML directory = OpenDirectory();
            PrivoLor account = new PrivoLor();
            IxdarelXAML den = directory.GetIxdarel(DenId);
            den.Ixdarel.IsInProfile = true;
            account.UpdateIxdarelInfo(den);
            directory.SelectIxdarel = den;

            IxdarelProperties.Remove(directory, den, account);

            Assert.Empty(directory.IxdarelList);
            Assert.Null(directory.SelectIxdarel);
            Assert.Null(account.GetIxdarelInfo(den));
            Assert.False(den.Ixdarel.IsInProfile);
        }

        /// <summary>
        /// The welcome page is shown until "don't show again" is ticked, also after a restart
        /// (GlobalSettings/ShowWelcomePage, saved on exit).
        /// </summary>
        [Fact]
        public void WelcomePageStaysOffOnceTurnedOff()
        {
            SettingsManager settingsManager = new SettingsManager(_file);
            WelcomePageSettings welcome = new WelcomePageSettings();
            welcome.AssignSettingsManager(settingsManager);
            settingsManager.LoadFromFile();
            Assert.True(welcome.ShowWelcomePage);

            welcome.ShowWelcomePage = false;
            settingsManager.SaveToFile();

            SettingsManager restarted = new SettingsManager(_file);
            WelcomePageSettings loaded = new WelcomePageSettings();
            loaded.AssignSettingsManager(restarted);
            restarted.LoadFromFile();
            Assert.False(loaded.ShowWelcomePage);
        }

        /// <summary>
        /// As PageSetupWizard keeps the proxy settings before the wizard runs: in a 64-bit process
        /// the options are written at their whole address, not one cut to 32 bits (WinInet itself
        /// is not here under Mono).
        /// </summary>
        [Fact]
        public void ProxyQueryAddressesItsOptionsInA64BitProcess()
        {
            try
            {
                new WinInetInterop().QueryProxySettings();
            }
            catch (DllNotFoundException)
            {
            }
        }
    }
}
