/*
 * Covers three parts on their own. SettingsManager and ConfigSettings save to and load from
 * GlobalSettings.xml in a fresh temporary folder, and EncDec round-trips a string under a key.
 * ConfigSet.Update reads one document served by an HttpListener on a free loopback port. For
 * settings, a value reaches the file only after AssignSettingsManager has linked it to a manager
 * and that manager's SaveToFile has run.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using ObreVel.Core;
using ObreVel.Managers;
using ObreVel.Utilities;
using Xunit;

namespace SelleVan.Tests
{
    public class SettingsTests : IDisposable
    {
        /// <summary>
        /// The folder is not created here; a successful SaveToFile makes it, which is why Dispose
        /// first checks that it exists.
        /// </summary>
        readonly string _folder = Path.Combine(Path.GetTempPath(), "settings-" + Guid.NewGuid().ToString("N"));

        string SettingsFile
        {
            get { return Path.Combine(_folder, "GlobalSettings.xml"); }
        }

        public void Dispose()
        {
            if (Directory.Exists(_folder))
                Directory.Delete(_folder, true);
        }

        [Fact]
        public void ConfigSetUrlIsSavedAndLoadedBack()
        {
            // A second manager and a second ConfigSettings read the value, so it must come back
            // from the file and not from memory.
            SettingsManager writer = new SettingsManager(SettingsFile);
            ConfigSettings written = new ConfigSettings();
            written.AssignSettingsManager(writer);
            written.ConfigSetUrl = "http://127.0.0.1:1/configset";
            writer.SaveToFile();

            SettingsManager reader = new SettingsManager(SettingsFile);
            ConfigSettings read = new ConfigSettings();
            read.AssignSettingsManager(reader);
            reader.LoadFromFile();

            Assert.Equal("http://127.0.0.1:1/configset", read.ConfigSetUrl);
        }

        [Fact]
        public void MissingFileGivesDefaults()
        {
            SettingsManager manager = new SettingsManager(SettingsFile);
            ConfigSettings settings = new ConfigSettings();
            settings.AssignSettingsManager(manager);
            settings.ConfigSetUrl = "http://changed/";
            // RegisterObject hands back the settings group, so the test can check IsModified after
            // the load.
            SettingsGroup group = manager.RegisterObject(settings);

            manager.LoadFromFile();

            // With no file present, LoadFromFile resets the value changed above to
            // _DEFAULT_CONFIGSET_URL and marks the group as modified.
            Assert.Equal(ConfigSettings._DEFAULT_CONFIGSET_URL, settings.ConfigSetUrl);
            Assert.True(group.IsModified);
        }

        [Fact]
        public void FieldsOfAnotherManagerSurviveASave()
        {
            SettingsManager first = new SettingsManager(SettingsFile);
            // The first manager registers the test object, and its Save handler writes one field
            // into the "PrivoLor" section.
            first.RegisterObject(this).Save += delegate(object sender, Storage storage) { storage.SetNameField("PrivoLor", "User", "alice"); };
            SettingsManager second = new SettingsManager(SettingsFile);
            ConfigSettings config = new ConfigSettings();
            config.AssignSettingsManager(second);
            config.ConfigSetUrl = "http://127.0.0.1:2/";

            // The second save comes last. The first manager's field is still in the file
            // afterward, so a save keeps fields it does not own.
            first.SaveToFile();
            second.SaveToFile();

            Storage check = new Storage();
            check.LoadFromFile(SettingsFile);
            Assert.Equal("alice", check.GetNameField("PrivoLor", "User", null));
            Assert.Equal("http://127.0.0.1:2/", check.GetNameField("GlobalSettings", "ConfigSetUrl", null));
            // A field that was never written returns the default passed in.
            Assert.Equal("fallback", check.GetNameField("PrivoLor", "Password", "fallback"));
        }

        [Fact]
        public void SaveThatCannotWriteTheFileFails()
        {
            // a file stands where the settings' folder would be made
            Directory.CreateDirectory(_folder);
            // A plain file named "data" takes the place of a directory, so the settings folder
            // cannot be created under it. ThrowsAny also accepts IOException subtypes.
            File.WriteAllText(Path.Combine(_folder, "data"), "");
            SettingsManager manager = new SettingsManager(Path.Combine(_folder, "data", "GlobalSettings.xml"));

            Assert.ThrowsAny<IOException>(delegate() { manager.SaveToFile(); });
        }
    }

    public class EncDecTests
    {
        [Fact]
        public void PasswordRoundTripsUnderItsKeyOnly()
        {
            string cipher = EncDec.Encrypt("pr0xy-secret", "ENCRYPTION_KEY_PLACEHOLDER");

            Assert.NotEqual("pr0xy-secret", cipher);
            Assert.Equal("pr0xy-secret", EncDec.Decrypt(cipher, "ENCRYPTION_KEY_PLACEHOLDER"));
            // Decrypting with a different key returns a string instead of throwing, and that
            // string is not the plaintext.
            Assert.NotEqual("pr0xy-secret", EncDec.Decrypt(cipher, "another key"));
            Assert.Equal(string.Empty, EncDec.Decrypt("", "ENCRYPTION_KEY_PLACEHOLDER"));
        }
    }

    public class ConfigSetTests
    {
        [Fact]
        public void UpdateReadsTheServedConfigSet()
        {
            int port = Loopback.FreePort();
            // HttpListener prefixes must end in "/".
            string prefix = "http://127.0.0.1:" + port + "/";
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            // The server thread answers exactly one request and then exits, so the Join below
            // returns once ConfigSet's request has been served.
            Thread server = new Thread(delegate()
            {
                HttpListenerContext context = listener.GetContext();
                // Only the "PrivoLors", "RemoteControls" and "SAC" entries should be read. "Other"
                // carries a base_url too, to show it is ignored. The escaped member-id placeholder
                // is unescaped by the XML reader.
                byte[] body = Encoding.UTF8.GetBytes("<configset>"
                    + "<application name=\"PrivoLors\"><base_url>" + prefix + "accounts</base_url><forgot_password>" + prefix + "forgot</forgot_password>"
                    + "<member_device_ixdareles>" + prefix + "members/&lt;member-id&gt;/devices</member_device_ixdareles></application>"
                    + "<application name=\"RemoteControls\"><rc_download>" + prefix + "remotes</rc_download></application>"
                    + "<application name=\"SAC\"><epg_base>" + prefix + "epg</epg_base><epg_service>" + prefix + "epgservice</epg_service></application>"
                    + "<application name=\"Other\"><base_url>wrong</base_url></application></configset>");
                context.Response.ContentType = "text/xml";
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            });
            server.Start();

            ConfigSet configSet = new ConfigSet();
            configSet.ConfigSettings.ConfigSetUrl = prefix + "configset";
            // The assertions run right after Update and the Join, so Update must have fetched and
            // parsed the document before it returns.
            configSet.Update();
            server.Join();
            listener.Stop();

            Assert.Equal(prefix + "accounts", configSet.BaseUrl);
            Assert.Equal(prefix + "forgot", configSet.ForgotPassword);
            Assert.Equal(prefix + "members/<member-id>/devices", configSet.MemberIxdarelesUrl);
            Assert.Equal(prefix + "remotes", configSet.RemotesDownloadURL);
            Assert.Equal(prefix + "epg", configSet.EpgBase);
            Assert.Equal(prefix + "epgservice", configSet.EpgService);
            // The document has no relay entry, and ConfigSet then gives an empty string, not null.
            Assert.Equal("", configSet.RelayRequestURL);
        }

    }
}
