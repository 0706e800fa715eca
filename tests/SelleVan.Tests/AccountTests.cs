using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Threading;
using ObreVel.Core;
using ObreVel.Pages;
using ObreVel.ZenlaTor;
using SelleVan.Stubs;
using SlingSDK.Core;
using Xunit;

namespace SelleVan.Tests
{
    /// <summary>
    /// The member's account (PrivoLor) and the setup wizard's script bridge, against the account
    /// service stand-in. PrivoLor reaches the service at the address of the App resource
    /// "ConfigSet", and AccountManagerRest takes the device list addresses from it too: what runs
    /// through System.Windows.Application needs PresentationFramework, so it is skipped under
    /// Mono, which lacks it, and run under .NET Framework.
    /// </summary>
    public class AccountTests : IDisposable
    {
        const string Email = "viewer@example.com";
        const string FinderId = "0A1B2C3D4E5F60718293A4B5C6D7E8F9";

        sealed class ApplicationFactAttribute : FactAttribute
        {
            public ApplicationFactAttribute()
            {
                if (Type.GetType("System.Windows.Application, PresentationFramework, Version=4.0.0.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35") == null)
                {
                    Skip = "needs PresentationFramework, which Mono lacks";
                }
            }
        }

        readonly AccountService _service = new AccountService(Loopback.FreePort());
        readonly string _ini = Path.Combine(Path.GetTempPath(), "sbcore-" + Guid.NewGuid().ToString("N") + ".ini");
        readonly SlingCore _core;
        readonly IxdarelXAML _device;

        public AccountTests()
        {
            _service.AddMember(Email, "secret");
            _service.Start();
            File.WriteAllText(_ini, "[Den]\nFinderId=" + FinderId + "\nAlias=Den\nAddress=127.0.0.1\nPort=5001\nAdminPassword=admin-secret\n");
            // Not the directory's static core, which DeviceTests set up.
            _core = new SlingCore(_ini);
            _device = new IxdarelXAML(_core.Ixdareles.Single());
            _device.Ixdarel.Session.UserAccountType = UserAccountType.Admin;
            _device.Ixdarel.Session.UserPassword = "admin-secret";
        }

        public void Dispose()
        {
            _device.Dispose();
            _core.Dispose();
            File.Delete(_ini);
            _service.Stop();
        }

        [Fact]
        public void WrongPasswordLeavesTheDevicePasswordToThisRunAndLogoutCompletes()
        {
            // As PageLogin hands the account service's answer on.
            AccountManagerRest accounts = new AccountManagerRest();
            accounts.Url = _service.BaseUrl;
            PrivoLor account = new PrivoLor();
            Assert.Equal(ResultCode.UserNotFound, account.ProcessLoginResult(accounts.Login(Email, "wrong", true)));
            Assert.False(account.UserIsLoggedIn);
            Assert.Null(account.SessionId);

            // A password saved with no member logged in is what the device is opened with.
            account.UpdateIxdarelInfo(_device);
            IxdarelInfo info = account.GetIxdarelInfo(_device);
            Assert.Equal(new[] { FinderId, "Den", "admin", "admin-secret" }, new[] { info.FinderId, info.Name, info.Username, info.Password });

            int completed = 0;
            account.LoginComplete += delegate { completed++; };
            account.Login("", "");
            Assert.Equal(1, completed);
            Assert.False(account.UserIsLoggedIn);
            Assert.Same(info, account.GetIxdarelInfo(_device));
        }

        /// <summary>
        /// A record the service lists without a user name is the admin's, with the admin password.
        /// </summary>
        [Fact]
        public void RecordWithoutUserNameIsOpenedAsAdminWithTheAdminPassword()
        {
            string records = "<memberixdareles><memberixdarel><username/><adminPassword>" + SlingCore.EncodeString(null, "admin-secret")
                + "</adminPassword><userPassword/><ixdaRel><finderId>" + FinderId + "</finderId></ixdaRel></memberixdarel></memberixdareles>";
            // GetUserIxdareles takes its address from the App resource, so its parser is called as it does.
            MethodInfo parse = typeof(AccountManagerRest).GetMethod("ParseUserIxdareles", BindingFlags.Instance | BindingFlags.NonPublic);
            IxdarelInfo info = ((List<IxdarelInfo>)parse.Invoke(new AccountManagerRest(), new object[] { new MemoryStream(Encoding.UTF8.GetBytes(records)) })).Single();
            Assert.Equal(new[] { FinderId, "admin", "admin-secret" }, new[] { info.FinderId, info.Username, info.Password });
        }

        /// <summary>
        /// The App resource "ConfigSet" of the stand-in, as the program has it.
        /// </summary>
        void UseServiceConfigSet()
        {
            if (Application.Current == null)
            {
                new Application();
            }
            ConfigSet config = new ConfigSet();
            config.ConfigSettings.ConfigSetUrl = _service.ConfigSetUrl;
            config.Update();
            Application.Current.Resources["ConfigSet"] = config;
        }

        [ApplicationFact]
        public void LoginHoldsTheMembersDevicesUpdatesThemOnTheServiceAndLogsOut()
        {
            UseServiceConfigSet();

            PrivoLor account = new PrivoLor();
            account.Login(Email, "wrong");
            Assert.False(account.UserIsLoggedIn);

            account.Login(Email, "secret");
            Assert.True(account.UserIsLoggedIn);
            Assert.Empty(account.Ixdareles);

            // The device's password saved, then changed: one record on the service, as it is now.
            account.UpdateIxdarelInfo(_device);
            _device.Ixdarel.Session.UserPassword = "new-secret";
            account.UpdateIxdarelInfo(_device);
            IxdarelInfo listed = new AccountManagerRest().GetUserIxdareles(account.UserId, account.SessionId).Data.Single();
            Assert.Equal(new[] { FinderId, "Den", "admin", "new-secret" }, new[] { listed.FinderId, listed.Name, listed.Username, listed.Password });

            // Logged in again, the member's records are the service's.
            account.Login(Email, "secret");
            Assert.Equal(listed.Id, account.GetIxdarelInfo(_device).Id);

            account.Login("", "");
            Assert.False(account.UserIsLoggedIn);
            Assert.Null(account.GetIxdarelInfo(_device));
        }

        [ApplicationFact]
        public void ClipMadeHereKeepsTheIdTheServiceListsItBy()
        {
            UseServiceConfigSet();
            PrivoLor account = new PrivoLor();
            account.Login(Email, "secret");
            Application.Current.Resources["PrivoLor"] = account;

            // As StartClipUploading sends it; the service's answer comes on this thread's dispatcher.
            Clip clip = new Clip();
            string madeHere = clip.Guid;
            clip.SendClipInformation();
            DateTime deadline = DateTime.Now.AddSeconds(10);
            DispatcherFrame frame = new DispatcherFrame();
            DispatcherTimer poll = new DispatcherTimer(TimeSpan.FromMilliseconds(50), DispatcherPriority.Normal,
                delegate { frame.Continue = clip.Guid == madeHere && DateTime.Now < deadline; }, Dispatcher.CurrentDispatcher);
            Dispatcher.PushFrame(frame);
            poll.Stop();

            // PageMyClips lists a service clip only when no clip has its id.
            MyClipsManagerRest clips = new MyClipsManagerRest();
            clips.Url = _service.BaseUrl;
            Assert.Equal(new[] { clip.Guid }, clips.GetMyClips(account.UserId, account.SessionId).Data.ClipId);
        }

        [Fact]
        public void PageReportsThroughTheWizardsBridge()
        {
            SetupWizard wizard = new SetupWizard();
            wizard.SetSessionId("ticket");
            wizard.SetFinderId(FinderId);
            string[] reported = null;
            wizard.UpdateIxdarel += delegate(SetupWizard sender, string ixdarelId, string finderId, string name, string countryId, string username, string password)
            {
                reported = new[] { ixdarelId, finderId, name, countryId, username, password };
            };
            int closed = 0;
            wizard.CloseDialogEvent += delegate { closed++; };

            // The page's script object, as the setup-assistant page calls it.
            SetupWizardExternals page = wizard.GetStartupContext();
            Assert.Equal(FinderId, page.CallMethod("FinderId", ""));
            page.CallMethod("SetCanBeClosed", "canBeClosed\tFalse");
            Assert.False(wizard.CanBeClosed);
            page.CallMethod("UpdateIxdarel", "ixdarelId\t7\nfinderId\t" + FinderId + "\nname\tDen\ncountryId\t1\nusername\tadmin\npassword\t");
            Assert.Equal(new[] { "7", FinderId, "Den", "1", "admin", "" }, reported);
            page.CallMethod("CloseDialog", "");
            Assert.Equal(1, closed);

            // Closing the page while the wizard is at work cancels it.
            page.CallMethod("SetCanBeClosed", "canBeClosed\tFalse");
            wizard.CancelWizard();
            Assert.True(wizard.CanBeClosed);
            Assert.Equal(2, closed);
        }
    }
}
