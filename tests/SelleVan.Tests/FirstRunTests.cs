using System;
using System.IO;
using ObreVel.Core;
using ObreVel.Managers;
using SelleVan.Stubs;
using Xunit;

namespace SelleVan.Tests
{
    /// <summary>
    /// The first-run settings that ship with the program (004_SelleVan/InitData), read the way
    /// App.LoadGlobalOptions reads them.
    /// </summary>
    public class FirstRunTests : IDisposable
    {
        readonly string _settingsFile = Path.Combine(Path.GetTempPath(), "globalsettings-" + Guid.NewGuid().ToString("N") + ".xml");

        public void Dispose()
        {
            File.Delete(_settingsFile);
        }

        static string ShippedFile(string name)
        {
            DirectoryInfo folder = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!Directory.Exists(Path.Combine(folder.FullName, "004_SelleVan")))
                folder = folder.Parent;
            return Path.Combine(folder.FullName, "004_SelleVan", "InitData", name);
        }

        [Fact]
        public void ShippedSettingsLoadTheConfigSetFromTheStandIn()
        {
            int port = Loopback.FreePort();
            AccountService service = new AccountService(port);
            string shipped = File.ReadAllText(ShippedFile("GlobalSettings.xml"));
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
    }
}
