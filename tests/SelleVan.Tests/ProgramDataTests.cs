using System;
using System.IO;
using ObreVel.Core;
using ObreVel.Managers;
using ObreVel.Navigation;
using SelleVan.Stubs;
using Xunit;

namespace SelleVan.Tests
{
    /// <summary>
    /// The data that ships with the program (SelleVan): its first-run settings, read the way
    /// App.LoadGlobalOptions reads them, and its skin's navigation data.
    /// </summary>
    public class ProgramDataTests : IDisposable
    {
        readonly string _settingsFile = Path.Combine(Path.GetTempPath(), "globalsettings-" + Guid.NewGuid().ToString("N") + ".xml");

        public void Dispose()
        {
            File.Delete(_settingsFile);
        }

        static string ShippedFile(string folderName, string name)
        {
            DirectoryInfo folder = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!Directory.Exists(Path.Combine(folder.FullName, "SelleVan")))
                folder = folder.Parent;
            return Path.Combine(folder.FullName, "SelleVan", folderName, name);
        }

        [Fact]
        public void ShippedSettingsLoadTheConfigSetFromTheStandIn()
        {
            int port = Loopback.FreePort();
            AccountService service = new AccountService(port);
            string shipped = File.ReadAllText(ShippedFile("InitData", "GlobalSettings.xml"));
            Assert.Contains(new AccountService(8080).ConfigSetUrl, shipped);
            File.WriteAllText(_settingsFile, shipped.Replace("127.0.0.1:8080", "127.0.0.1:" + port));
            service.Start();
            try
            {
                SettingsManager settingsManager = new SettingsManager(_settingsFile);
                ConfigSet configSet = new ConfigSet();
                configSet.ConfigSettings.AssignSettingsManager(settingsManager);
                settingsManager.LoadFromFile();
                configSet.Update();

                Assert.Equal(service.ConfigSetUrl, configSet.ConfigSettings.ConfigSetUrl);
                Assert.Equal(service.BaseUrl, configSet.BaseUrl);
            }
            finally
            {
                service.Stop();
            }
        }

        /// <summary>
        /// The skin's navigation data, as the main window has the navigator read it: back from the
        /// player goes to the page visited before, the start page has no back, and a reset goes
        /// back to the start page.
        /// </summary>
        [Fact]
        public void SkinNavigationGoesBackAndResetsToTheStartPage()
        {
            NavigatorManager navigator = new NavigatorManager();
            navigator.Load(ShippedFile("skin", "Navigator.xml"));
            string opened = null;
            navigator.PageChanged += delegate(NavigatorManager sender, string oldPage, string newPage, bool isBack) { opened = newPage; };

            navigator.OpenPage("PART_PageIxdarelDirectory");
            navigator.OpenPage("PART_PageLogin");
            navigator.OpenPage("PART_ScreenPlayer");
            Assert.True(navigator.GoBack());
            Assert.Equal("PART_PageLogin", opened);
            Assert.True(navigator.GoBack());
            Assert.Equal("PART_PageIxdarelDirectory", navigator.CurrentPage);
            Assert.False(navigator.GoBack());
            Assert.NotEmpty(navigator.GetPage("PART_PageIxdarelDirectory").TabItems);

            navigator.OpenPage("PART_ScreenPlayer");
            navigator.ResetPage();
            Assert.Equal("PART_PageIxdarelDirectory", opened);
        }
    }
}
