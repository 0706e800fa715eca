/*
 * Tests the REST manager classes against an AccountService that each test instance starts on a
 * free loopback port and stops in Dispose. xUnit builds a new instance for every test, so each
 * test gets a fresh service holding one member and a ticket from a login made in the constructor.
 * Wait turns callback-style asynchronous calls into blocking ones bounded by ten seconds. The last
 * test leaves the service aside and runs its own HttpListener, to see how raw HTTP statuses become
 * result codes.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading;
using ObreVel.Controls;
using ObreVel.Core;
using ObreVel.ZenlaTor;
using SelleVan.ServiceConnector.Rest;
using SelleVan.Stubs;
using Xunit;

namespace SelleVan.Tests
{
    public class AccountServiceTests : IDisposable
    {
        const string Email = "viewer@example.com";
        const string FinderId = "00-11-AB";

        readonly AccountService _service = new AccountService(Loopback.FreePort());
        readonly string _memberId;
        readonly string _ticket;

        /// <summary>
        /// The member must exist before the login, and Start must come before it because Login is
        /// an HTTP call to the service; the ticket obtained here is reused by the favourites and
        /// clips tests.
        /// </summary>
        public AccountServiceTests()
        {
            _memberId = _service.AddMember(Email, "secret");
            _service.Start();
            _ticket = Manager<AccountManagerRest>().Login(Email, "secret", true).Data.Ticket;
        }

        public void Dispose()
        {
            _service.Stop();
        }


        /// <summary>
        /// The new() constraint lets any ManagerRest subclass with a parameterless constructor be
        /// built here, already pointed at this test's service.
        /// </summary>
        T Manager<T>() where T : ManagerRest, new()
        {
            T manager = new T();
            manager.Url = _service.BaseUrl;
            return manager;
        }

        /// <summary>
        /// Starts an asynchronous call and waits for the value its handler hands on.
        /// </summary>
        static T Wait<T>(Action<Action<T>> start)
        {
            T got = default(T);
            ManualResetEvent done = new ManualResetEvent(false);
            start(delegate(T value) { got = value; done.Set(); });
            Assert.True(done.WaitOne(10000));
            return got;
        }

        [Fact]
        public void LoginRightAndWrongAndTicketValidation()
        {
            AccountManagerRest accounts = Manager<AccountManagerRest>();
            // A wrong password is reported as UserNotFound, not as a separate code.
            Assert.Equal(ResultCode.UserNotFound, accounts.Login(Email, "wrong", false).ErrorCode);

            LogInResult login = Wait<LoginCompletedEventArgs>(set =>
            {
                // The handler is attached before LoginAsync starts, so the completion cannot be
                // missed.
                accounts.LoginCompleted += (sender, e) => set(e);
                accounts.LoginAsync(Email, "secret", true);
            }).Result;
            Assert.Equal(ResultCode.Ok, login.ErrorCode);
            Assert.Equal(_memberId, login.Data.Identity);

            // Validating the ticket from the asynchronous login must give back the member added in
            // the constructor.
            LogInResult validated = accounts.Validation(login.Data.Ticket);
            Assert.Equal(ResultCode.Ok, validated.ErrorCode);
            Assert.Equal(_memberId, validated.Data.Identity);
        }

        [Fact]
        public void EpgFavouriteGroupIsAddedListedRenamedAndRemoved()
        {
            FavoritesManagerRest favourites = Manager<FavoritesManagerRest>();
            FavoriteGroup group = new FavoriteGroup();
            group.Name = "News";
            group.Channels = new ChannelList { "11_2", "12_5" };
            AddFavoriteGroupResult added = Wait<AddFavoriteGroupResult>(set =>
                favourites.AddFavoritesGroupAsync(_memberId, _ticket, FinderId, "1", "L1", group, (sender, result, epg) => set(result)));
            Assert.Equal(ResultCode.Ok, added.ErrorCode);
            // The id the service assigned is copied into the group, because the update, get and
            // remove calls below address the group by it.
            group.Id = added.Id;

            MemberFavouriteChannelList listed = favourites.GetFavoritesGroups(_memberId, _ticket, FinderId, "1", "L1").Data.MemberFavouriteChannelList.Single();
            Assert.Equal(new[] { added.Id, "News" }, new[] { listed.FavouriteListId, listed.FavouriteListName });
            // Channels are compared as "station_channel" strings in the order sent, so "11_2" must
            // come back as station 11, channel 2.
            Assert.Equal(group.Channels, listed.MemberFavouriteChannels.MemberFavouriteChannel.Select(c => c.StationNumber + "_" + c.ChannelNumber));

            group.Name = "Sport";
            Assert.True(favourites.UpdateFavoritesGroup(_memberId, _ticket, FinderId, "1", "L1", group));
            Assert.Equal("Sport", favourites.GetFavoriteGroup(_memberId, _ticket, FinderId, "1", "L1", group.Id).Data.FavouriteListName);

            Assert.True(favourites.RemoveFavoritesGroup(_memberId, _ticket, FinderId, "1", "L1", group));
            Assert.Empty(favourites.GetFavoritesGroups(_memberId, _ticket, FinderId, "1", "L1").Data.MemberFavouriteChannelList);
        }

        [Fact]
        public void NonEpgFavouriteGroupIsAddedWithAChannelListedAndRemoved()
        {
            FavoritesManagerRest favourites = Manager<FavoritesManagerRest>();
            FavoriteGroup group = new FavoriteGroup();
            // The '&' and '=' in this name would split a form-encoded body if they were not
            // escaped; the assertion below checks the name comes back unchanged.
            group.Name = "Films & TV=100%";
            group.Id = Wait<AddFavoriteGroupResult>(set =>
                favourites.AddFavoritesGroupAsync_NonUSA(_memberId, _ticket, FinderId, "1", "L1", group, (sender, result, epg) => set(result))).Id;
            // The body EPGControl.AddChannelAsyncNonUSA sends for one channel.
            Wait<RequestResult>(set => favourites.UpdateFavoritesGroupAsyncNonUSA(_memberId, _ticket, FinderId, "1", "L1", group, null,
                "shortcutChannelId=7&command=107&caption=Seven&description=Cinema", (sender, result) => set(result)));

            MemberShortcutFavourite listed = Wait<GetMemberShortcutFavouritesResult>(set =>
                favourites.GetFavoritesGroupsAsyncNON_USA(_memberId, _ticket, (sender, result) => set(result))).Data.MemberShortcutFavourite.Single();
            MembershortcutFavouriteChannel channel = listed.MemberShortcutFavouriteChannels.MembershortcutFavouriteChannel.Single();
            // The group name comes back as Description, and each field of the body sent above maps
            // to one property of the single channel.
            Assert.Equal(new[] { group.Id, "Films & TV=100%", "7", "107", "Seven", "Cinema" },
                new[] { listed.MemberShortcutFavouriteId, listed.Description, channel.ShortcutChannelId, channel.Command, channel.Caption, channel.Description });

            Wait<RequestResult>(set => favourites.RemoveFavoritesGroupAsync_NonUSA(_memberId, _ticket, FinderId, "1", "L1", group, (sender, result) => set(result)));
            Assert.Empty(Wait<GetMemberShortcutFavouritesResult>(set =>
                favourites.GetFavoritesGroupsAsyncNON_USA(_memberId, _ticket, (sender, result) => set(result))).Data.MemberShortcutFavourite);
        }

        [Fact]
        public void ClipMetadataIsAddedAndClipsListed()
        {
            MyClipsManagerRest clips = Manager<MyClipsManagerRest>();
            // A Clip needs WPF, which Mono lacks; a null clip is sent without a body.
            AddClipMetadataResult added = clips.AddClipMetadata(_memberId, _ticket, null);
            Assert.Equal(ResultCode.Ok, added.ErrorCode);
            // GetMyClips must list exactly the one id that AddClipMetadata returned.
            Assert.Equal(new[] { added.Data }, clips.GetMyClips(_memberId, _ticket).Data.ClipId);
        }

        [Fact]
        public void ConfigSetNamesTheAccountPagesThatTheStandInAnswers()
        {
            ConfigSet config = new ConfigSet();
            config.ConfigSettings.ConfigSetUrl = _service.ConfigSetUrl;
            // Update reads the config set from the service, which fills in the account page URLs
            // fetched below; each page is checked only by its opening text.
            config.Update();
            WebClient web = new WebClient();
            Assert.StartsWith("Create an account", web.DownloadString(config.AccountHomePage));
            Assert.StartsWith("Forgot your password", web.DownloadString(config.ForgotPassword));
        }

        /// <summary>
        /// A subclass gives the test a way to call SendRequest on any URL and see only the result
        /// code.
        /// </summary>
        class Probe : ManagerRest
        {
            public int Send(string url)
            {
                return SendRequest(new RestRequest(url, RestRequestMethod.Get)).ErrorCode;
            }
        }

        [Fact]
        public void HttpStatusesMapToResultCodes()
        {
            // Answers /N with status N.
            string url = "http://127.0.0.1:" + Loopback.FreePort() + "/";
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            // A background thread does not keep the test process alive; once the listener is
            // closed, GetContext throws and the empty catch ends the loop.
            new Thread(delegate()
            {
                try
                {
                    while (true)
                    {
                        HttpListenerContext context = listener.GetContext();
                        // The status is the last URL segment, so a request for "/404" is answered
                        // with 404.
                        context.Response.StatusCode = int.Parse(context.Request.Url.Segments.Last());
                        context.Response.Close();
                    }
                }
                catch (Exception)
                {
                }
            }) { IsBackground = true }.Start();

            Probe probe = new Probe();
            // Pairs in order: 200 gives Ok, 203 RegistrationNotCompleted, 201, 204 and 404 Ok, 401
            // UserNotFound, 500 SoapException and 403 Failed.
            Assert.Equal(new[] { ResultCode.Ok, ResultCode.RegistrationNotCompleted, ResultCode.Ok, ResultCode.Ok, ResultCode.Ok, ResultCode.UserNotFound, ResultCode.SoapException, ResultCode.Failed },
                new[] { 200, 203, 201, 204, 404, 401, 500, 403 }.Select(status => probe.Send(url + status)));
            listener.Close();
            // With the listener closed nothing answers on that port, so the request fails before
            // any status arrives and maps to ServiceUnavailable.
            Assert.Equal(ResultCode.ServiceUnavailable, probe.Send(url + "200"));
        }
    }
}
