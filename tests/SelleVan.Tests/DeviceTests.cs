/*
 * Each test writes device sections to its own ini file, sets a SlingCore on that file as the
 * static SlingDirectoryXAML.SlingCore, and opens a directory on it through OpenDirectory. Device
 * events arrive on other threads, so every test waits on a wait handle with a five-second limit
 * before it asserts. OpenSession is the shared way to open a session: it sets the account type and
 * password first, then reports IsOpened after DeviceOpened fires. Dispose expects OpenDirectory to
 * have run, since it tears down the directory and the static core that OpenDirectory set.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using ObreVel.Core;
using SlingSDK.Core;
using Xunit;

namespace SelleVan.Tests
{
    /// <summary>
    /// The device directory, device sessions and inputs on the SDK stand-in: its devices are those of
    /// an ini file, and its events come on worker threads (no WPF dispatcher here). PlayerStruct
    /// and PlayersManager don't load under Mono (PlayerStruct's fields and delegates name
    /// WindowsFormsHost and BitmapSource).
    /// </summary>
    // Both classes set the static SlingDirectoryXAML.SlingCore, so they do not run side by side.
    [Collection("SlingCore")]
    public class DeviceTests : IDisposable
    {
        const string LivingRoomId = "0A1B2C3D4E5F60718293A4B5C6D7E8F9";
        const string DenId = "1122334455667788990011223344556F";
        /// <summary>
        /// Every section and extra key ends in a newline, so strings can be joined as they are, as
        /// in LivingRoom + Den or LivingRoom + "Input2=Composite\n". Keys appended after a section
        /// belong to the last section before them.
        /// </summary>
        const string LivingRoom = "[LivingRoom]\nFinderId=" + LivingRoomId + "\nAlias=Living room\nAddress=127.0.0.1\nPort=5001\n"
            + "AdminPassword=admin-secret\nUserPassword=guest\nInput1=Tuner:2,4\n";
        const string Den = "[Den]\nFinderId=" + DenId + "\nAlias=Den\nAddress=127.0.0.2\nPort=5001\n";

        /// <summary>
        /// xUnit builds one instance for each test, so each test gets its own file name, and
        /// Dispose deletes the file.
        /// </summary>
        readonly string _ini = Path.Combine(Path.GetTempPath(), "sbcore-" + Guid.NewGuid().ToString("N") + ".ini");
        /// <summary>
        /// Null until OpenDirectory runs; Dispose calls into it without a null check.
        /// </summary>
        SlingDirectoryXAML _directory;

        /// <summary>
        /// As App.xaml.cs starts them: the SDK core on the ini file, and the directory resource.
        /// </summary>
        SlingDirectoryXAML OpenDirectory(string ini)
        {
            // The core reads its devices from this file, so the file must be written before the
            // core is built.
            File.WriteAllText(_ini, ini);
            SlingDirectoryXAML.SlingCore = new SlingCore(_ini);
            _directory = new SlingDirectoryXAML();
            return _directory;
        }

        public void Dispose()
        {
            // The directory is disposed before the core it uses. The static core is then cleared
            // so the next test in the "SlingCore" collection does not pick up a disposed one.
            _directory.DisposeManagedResources();
            SlingDirectoryXAML.SlingCore.Dispose();
            SlingDirectoryXAML.SlingCore = null;
            File.Delete(_ini);
        }

        [Fact]
        public void DirectoryFollowsDiscovery()
        {
            // The directory lists devices in ini order, so it gives "Living room" and then "Den".
            SlingDirectoryXAML directory = OpenDirectory(LivingRoom + Den);
            Assert.Equal(new[] { "Living room", "Den" }, directory.IxdarelList.Select(box => box.Ixdarel.Alias));
            IxdarelXAML livingRoom = directory.GetIxdarel(LivingRoomId);

            // The file now lists only the living room, so the next discovery round finds the den
            // gone.
            File.WriteAllText(_ini, LivingRoom);
            ManualResetEventSlim finished = new ManualResetEventSlim();
            // The handler is attached before auto-refresh is turned on, so a round that ends at
            // once still sets the event.
            directory.DiscoveryFinished += delegate { finished.Set(); };
            SlingDirectoryXAML.SlingCore.Ixdareles.LANAutoRefreshEnabled = true;

            Assert.True(finished.Wait(5000), "no discovery round");
            // The device still present keeps the same wrapper object it had before the refresh;
            // only the den's entry is removed.
            Assert.Same(livingRoom, Assert.Single(directory.IxdarelList));
            Assert.Null(directory.GetIxdarel(DenId));
        }

        /// <summary>
        /// As PlayerStruct opens a session: the account and password on the device's session, then
        /// IxdarelSessionOpen.
        /// </summary>
        static bool OpenSession(IxdarelXAML box, UserAccountType account, string password)
        {
            // A refused password also raises DeviceOpened. Without that, the Admin case below
            // would fail on the wait and not on the result, so the outcome is read from IsOpened.
            ManualResetEventSlim opened = new ManualResetEventSlim();
            box.Ixdarel.DeviceOpened += delegate { opened.Set(); };
            // The account type and password are set on the session before IxdarelSessionOpen,
            // which opens with whatever the session holds at that moment.
            box.Ixdarel.Session.UserAccountType = account;
            box.Ixdarel.Session.UserPassword = password;
            box.IxdarelSessionOpen();
            Assert.True(opened.Wait(5000), "the device did not answer");
            return box.IsOpened;
        }

        [Fact]
        public void SessionOpensWithTheRightPasswordOnly()
        {
            IxdarelXAML livingRoom = OpenDirectory(LivingRoom).GetIxdarel(LivingRoomId);

            // "guest" is the living room's UserPassword and not its AdminPassword. So the admin
            // attempt is refused and the regular one on the same box succeeds.
            Assert.False(OpenSession(livingRoom, UserAccountType.Admin, "guest"));
            Assert.True(OpenSession(livingRoom, UserAccountType.Regular, "guest"));
        }

        [Fact]
        public void InputsLoadAgainOverANewSession()
        {
            IxdarelXAML livingRoom = OpenDirectory(LivingRoom).GetIxdarel(LivingRoomId);
            // An AutoResetEvent clears itself after each WaitOne, so the second wait below needs a
            // second InputsLoaded.
            AutoResetEvent loaded = new AutoResetEvent(false);
            livingRoom.Inputs.InputsLoaded += delegate { loaded.Set(); };
            Assert.True(OpenSession(livingRoom, UserAccountType.Regular, "guest"));
            livingRoom.Inputs.LoadConfigurations();
            Assert.True(loaded.WaitOne(5000), "no inputs loaded");

            ManualResetEventSlim closed = new ManualResetEventSlim();
            livingRoom.Ixdarel.DeviceClosed += delegate { closed.Set(); };
            // The test waits for DeviceClosed before reopening, so the new session does not
            // overlap the old one.
            livingRoom.IxdarelSessionClose();
            Assert.True(closed.Wait(5000), "the device did not close");
            Assert.True(OpenSession(livingRoom, UserAccountType.Regular, "guest"));

            // As ScreenPlayer.LoadInputs at the next start of play: inputs not loaded load again.
            Assert.False(livingRoom.Inputs.IsInputsLoaded);
            // Closing the session cleared IsInputsLoaded, so LoadConfigurations has to fetch the
            // inputs again.
            livingRoom.Inputs.LoadConfigurations();
            Assert.True(loaded.WaitOne(5000), "no inputs loaded again");
        }

        [Fact]
        public void SwitchingTheInputIsReportedWithItsWrapper()
        {
            // Input1 is the living room's Tuner and the appended line adds a Composite input, so
            // inputs[1] is Composite and the current input starts as Tuner.
            InputXAMLList inputs = OpenDirectory(LivingRoom + "Input2=Composite\n").GetIxdarel(LivingRoomId).Inputs;
            Assert.Equal(InputType.Tuner, inputs.CurrentInput.Input.Type);
            InputXAML switched = null;
            ManualResetEventSlim reported = new ManualResetEventSlim();
            inputs.CurrentInputSwitched += delegate(object sender, InputXAML xinput)
            {
                switched = xinput;
                reported.Set();
            };

            // Setting CurrentInput starts the switch, and the report arrives on another thread, so
            // the test waits for it.
            inputs.CurrentInput = inputs[1];

            Assert.True(reported.Wait(5000), "no switch reported");
            // The event hands back the wrapper already in the list, not a new InputXAML.
            Assert.Same(inputs[1], switched);
            Assert.Equal(InputType.Composite, inputs.CurrentInput.Input.Type);
        }

        [Fact]
        public void GuideNeedsAConfiguredUsInputWithALineup()
        {
            // The living room gets a US lineup on its Tuner input. The den gets an HDMI input with
            // a CA lineup and a Cable category, so it passes every check but the country check.
            SlingDirectoryXAML directory = OpenDirectory(LivingRoom + "Input1.DeviceId=0815\nInput1.LineupId=US-1\nInput1.CountryString=US\n"
                + Den + "Input1=HDMI\nInput1.DeviceId=0815\nInput1.LineupId=CA-1\nInput1.CountryString=CA\nInput1.DeviceCategoryString=Cable\n");
            IxdarelXAML livingRoom = directory.GetIxdarel(LivingRoomId);
            IxdarelXAML den = directory.GetIxdarel(DenId);

            Assert.True(livingRoom.IsEPGAvailable);
            Assert.True(den.CurrentInputIsConfigured && den.HasLineup && den.DeviceCategorySupportsEPG);
            // Country alone is enough to make the guide unavailable, even with a configured input,
            // a lineup and a supported category.
            Assert.False(den.CountrySupportsEPG);
            Assert.False(den.IsEPGAvailable);
        }
    }
}
