/*
 * Stand-in for the account web service (and the clip service and the config set service): a
 * small HttpListener server on 127.0.0.1 that keeps members, tickets, device records, favourite
 * groups and clips in memory and answers the calls of ObreVel.ZenlaTor's managers in the shapes
 * they parse. As the client's RestRequest sends them, the ticket and the parameters come in the
 * query string and RequestBody is the request body (XML, or form text). Members are only those
 * added by AddMember. The account site's create-account and
 * forgot-password addresses (SelleVan/fb_home_page, PrivoLors/forgot_password) are plain pages here.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;

namespace SelleVan.Stubs
{
    public partial class AccountService
    {
        private const string MEMBER = "^/v1/member/([^/]+)";
        private const string EPG_FAVOURITES = MEMBER + "/device/ixdarel/([^/]+)/input/([^/]+)/lineup/([^/]+)/channels/favourites";
        private const string CONFIG_SET_PATH = "/configurationservices/rest/v1/configuration/product/";
        private const string ACCOUNT_HOME_PAGE = "/account";
        private const string FORGOT_PASSWORD = "/account/forgot_password";

        /// <summary>
        /// Device record fields that the client writes and reads at the record's top level; the
        /// others it reads under ixdaRel.
        /// </summary>
        private static readonly string[] RECORD_FIELDS = { "displayName", "username", "adminPassword", "userPassword", "wanIpAddress", "remoteViewingPort", "lookupByFinderId" };
        private static readonly string[] IXDAREL_FIELDS = { "finderId", "lastIpAddress", "lastPort", "productSignature", "macAddress" };

        private class Member
        {
            public string Id;
            public string Email;
            public string Password;
            public List<XElement> Devices = new List<XElement>();
            public Dictionary<string, List<XElement>> FavouriteLists = new Dictionary<string, List<XElement>>();
            public List<XElement> ShortcutFavourites = new List<XElement>();
            public Dictionary<string, string> SelectedShortcutFavourite = new Dictionary<string, string>();
            public List<string> Clips = new List<string>();
        }

        private class Refusal : Exception
        {
            public int Status;

            public Refusal(int status)
            {
                Status = status;
            }
        }

        private readonly object _lock = new object();
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _baseUrl;
        private readonly List<Member> _members = new List<Member>();
        private readonly Dictionary<string, Member> _tickets = new Dictionary<string, Member>();
        private int _nextId = 1000;

        public AccountService(int port)
        {
            _baseUrl = "http://127.0.0.1:" + port;
            _listener.Prefixes.Add(_baseUrl + "/");
        }

        /// <summary>
        /// What the ConfigSet gives as base_url: the login, ticket and favourites calls go below it.
        /// </summary>
        public string BaseUrl
        {
            get { return _baseUrl; }
        }

        public string ConfigSetUrl
        {
            get { return _baseUrl + CONFIG_SET_PATH + "200.00.US.99"; }
        }

        /// <summary>
        /// Adds a member who can log in; returns the member's id.
        /// </summary>
        public string AddMember(string email, string password)
        {
            lock (_lock)
            {
                Member member = new Member();
                member.Id = NewId();
                member.Email = email;
                member.Password = password;
                _members.Add(member);
                return member.Id;
            }
        }

        public void Start()
        {
            _listener.Start();
            Thread thread = new Thread(Serve);
            thread.IsBackground = true;
            thread.Start();
        }

        public void Stop()
        {
            _listener.Close();
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                try
                {
                    Handle(context);
                }
                catch (Exception)
                {
                    // The client went away, or the listener answered by itself.
                }
            }
        }

        private void Handle(HttpListenerContext context)
        {
            if (AnswerRemote(context)) return;
            HttpListenerRequest request = context.Request;
            if (AnswerSetupAssistant(context)) return;
            string body = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
            int status = 200;
            string answer;
            try
            {
                lock (_lock)
                {
                    answer = Answer(request.HttpMethod, request.Url.AbsolutePath.TrimEnd('/'), request.QueryString, body, ref status);
                }
            }
            catch (Refusal refusal)
            {
                status = refusal.Status;
                answer = "";
            }
            catch (Exception ex)
            {
                status = 500;
                answer = ex.Message;
            }

            byte[] bytes = Encoding.UTF8.GetBytes(answer ?? "");
            context.Response.StatusCode = status;
            context.Response.ContentType = (answer != null && answer.StartsWith("<")) ? "text/xml; charset=utf-8" : "text/plain; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        /// <summary>
        /// Answers one call: returns the body and sets status when it is not 200; an unknown path is
        /// 404, a known path with another verb 405, a missing or unknown ticket 401, another
        /// member's path 403.
        /// </summary>
        private string Answer(string verb, string path, NameValueCollection query, string body, ref int status)
        {
            Match m;
            if (path.StartsWith(CONFIG_SET_PATH) && verb == "GET")
            {
                return AddClientAddresses(ConfigSet()).ToString();
            }
            if ((path == ACCOUNT_HOME_PAGE || path == FORGOT_PASSWORD) && verb == "GET")
            {
                return (path == ACCOUNT_HOME_PAGE ? "Create an account" : "Forgot your password") + ": a page of the account service stand-in, not the real site.";
            }
            if (path.StartsWith(GUIDE_PATH + "/"))
            {
                return Guide(verb, path, query);
            }
            if (path == "/v1/identitypoint" && verb == "POST")
            {
                Member member = _members.FirstOrDefault(x => x.Email == query["email_address"] && x.Password == query["password"]);
                if (member == null)
                {
                    throw new Refusal(401);
                }
                string ticket = Guid.NewGuid().ToString("N");
                _tickets[ticket] = member;
                return IdentityPoint(ticket, member);
            }
            if (path == "/v1/ticket" && verb == "POST")
            {
                return IdentityPoint(query["ticket"], ByTicket(query));
            }

            if ((m = Regex.Match(path, MEMBER + "/devices$")).Success)
            {
                Member member = Authorize(m, query);
                if (verb == "GET")
                {
                    return new XElement("memberixdareles", member.Devices).ToString();
                }
                Expect(verb, "PUT");
                XElement device = new XElement("memberixdarel", new XElement("memberIxdaRelId", NewId()), new XElement("ixdaRel", new XElement("ixdaRelId", NewId())));
                member.Devices.Add(SetFields(device, query));
                status = 201;
                return "";
            }
            if ((m = Regex.Match(path, MEMBER + "/devices/([^/]+)$")).Success)
            {
                Member member = Authorize(m, query);
                XElement device = Find(member.Devices, "memberIxdaRelId", m.Groups[2].Value);
                if (verb == "DELETE")
                {
                    member.Devices.Remove(device);
                    status = 204;
                    return "";
                }
                Expect(verb, "POST");
                SetFields(device, query);
                return "";
            }

            if ((m = Regex.Match(path, EPG_FAVOURITES + "$")).Success)
            {
                List<XElement> lists = FavouriteLists(Authorize(m, query), m);
                if (verb == "GET")
                {
                    return new XElement("MemberFavouriteChannelLists", lists).ToString();
                }
                Expect(verb, "POST");
                XElement list = FavouriteList(NewId(), XElement.Parse(body));
                lists.Add(list);
                return new XElement("favouritelist", new XElement("favouriteListId", (string)list.Element("FavouriteListId"))).ToString();
            }
            if ((m = Regex.Match(path, EPG_FAVOURITES + "/([^/]+)$")).Success)
            {
                List<XElement> lists = FavouriteLists(Authorize(m, query), m);
                XElement list = Find(lists, "FavouriteListId", m.Groups[5].Value);
                if (verb == "GET")
                {
                    return list.ToString();
                }
                if (verb == "DELETE")
                {
                    lists.Remove(list);
                    status = 204;
                    return "";
                }
                Expect(verb, "PUT");
                lists[lists.IndexOf(list)] = FavouriteList(m.Groups[5].Value, XElement.Parse(body));
                return "";
            }

            if ((m = Regex.Match(path, MEMBER + "/shortcut/favourites$")).Success)
            {
                Member member = Authorize(m, query);
                if (verb == "GET")
                {
                    return new XElement("MemberShortcutFavourites", member.ShortcutFavourites).ToString();
                }
                Expect(verb, "POST");
                string id = NewId();
                member.ShortcutFavourites.Add(new XElement("MemberShortcutFavourite", new XElement("MemberShortcutFavouriteId", id),
                    new XElement("Description", Form(body)["description"]), new XElement("MemberShortcutFavouriteChannels")));
                return new XElement("memberShortcutFavourite", new XElement("memberShortcutFavouriteId", id)).ToString();
            }
            if ((m = Regex.Match(path, MEMBER + "/shortcut/favourite/([^/]+)(/channels)?$")).Success)
            {
                Member member = Authorize(m, query);
                XElement favourite = Find(member.ShortcutFavourites, "MemberShortcutFavouriteId", m.Groups[2].Value);
                XElement channels = favourite.Element("MemberShortcutFavouriteChannels");
                NameValueCollection form = Form(body);
                if (!m.Groups[3].Success)
                {
                    Expect(verb, "DELETE");
                    member.ShortcutFavourites.Remove(favourite);
                    status = 204;
                }
                else if (verb == "PUT")
                {
                    // Keeps the channels whose ids are listed.
                    string[] kept = form.GetValues("id") ?? new string[0];
                    channels.Elements().Where(x => !kept.Contains((string)x.Element("MemberShortcutFavouriteChannelId"))).Remove();
                }
                else
                {
                    Expect(verb, "POST");
                    channels.Add(new XElement("MembershortcutFavouriteChannel", new XElement("MemberShortcutFavouriteChannelId", NewId()),
                        new XElement("ShortcutChannelId", form["shortcutChannelId"] ?? ""), new XElement("Command", form["command"]),
                        new XElement("Caption", form["caption"]), new XElement("Description", form["description"])));
                }
                return "";
            }
            if ((m = Regex.Match(path, MEMBER + "/device/ixdarel/([^/]+)/input/([^/]+)/shortcut/favourite$")).Success)
            {
                Dictionary<string, string> selected = Authorize(m, query).SelectedShortcutFavourite;
                string key = m.Groups[2].Value + "/" + m.Groups[3].Value;
                if (verb == "GET")
                {
                    if (!selected.ContainsKey(key))
                    {
                        throw new Refusal(404);
                    }
                    return new XElement("memberShortcutFavourite", new XElement("memberShortcutFavouriteId", selected[key])).ToString();
                }
                if (verb == "DELETE")
                {
                    selected.Remove(key);
                    status = 204;
                    return "";
                }
                Expect(verb, "POST", "PUT");
                selected[key] = Form(body)["memberShortcutFavouriteId"];
                return "";
            }

            if ((m = Regex.Match(path, MEMBER + "/clips$")).Success)
            {
                Member member = Authorize(m, query);
                Expect(verb, "GET");
                return new XElement("MemberClips", member.Clips.Select(x => new XElement("ClipId", x))).ToString();
            }
            if (path == "/v1/clip/metadata")
            {
                Member member = ByTicket(query);
                Expect(verb, "PUT");
                if (body.Length > 0)
                {
                    XElement.Parse(body);
                }
                string id = NewId();
                member.Clips.Add(id);
                return id;
            }
            if (path == "/v1/clip/asset")
            {
                Member member = ByTicket(query);
                Expect(verb, "PUT");
                if (!member.Clips.Contains(query["guid"]) || string.IsNullOrEmpty(query["file"]))
                {
                    throw new Refusal(404);
                }
                return "";
            }
            return ShortcutChannels(verb, path, query);
        }

        private string NewId()
        {
            return (_nextId++).ToString();
        }

        private static void Expect(string verb, params string[] verbs)
        {
            if (!verbs.Contains(verb))
            {
                throw new Refusal(405);
            }
        }

        private Member ByTicket(NameValueCollection query)
        {
            string ticket = query["ticket"];
            if (ticket == null || !_tickets.ContainsKey(ticket))
            {
                throw new Refusal(401);
            }
            return _tickets[ticket];
        }

        /// <summary>
        /// The ticket's member, who must be the member the path names.
        /// </summary>
        private Member Authorize(Match path, NameValueCollection query)
        {
            Member member = ByTicket(query);
            if (member.Id != path.Groups[1].Value)
            {
                throw new Refusal(403);
            }
            return member;
        }

        private static XElement Find(List<XElement> items, string idName, string id)
        {
            XElement item = items.FirstOrDefault(x => (string)x.Element(idName) == id);
            if (item == null)
            {
                throw new Refusal(404);
            }
            return item;
        }

        /// <summary>
        /// The groups of one device input and lineup; path groups 2-4 are finder, input, lineup.
        /// </summary>
        private static List<XElement> FavouriteLists(Member member, Match path)
        {
            string key = path.Groups[2].Value + "/" + path.Groups[3].Value + "/" + path.Groups[4].Value;
            if (!member.FavouriteLists.ContainsKey(key))
            {
                member.FavouriteLists[key] = new List<XElement>();
            }
            return member.FavouriteLists[key];
        }

        /// <summary>
        /// Turns the client's favouritelist body into the group as it is listed.
        /// </summary>
        private static XElement FavouriteList(string id, XElement favouritelist)
        {
            return new XElement("MemberFavouriteChannelList",
                new XElement("FavouriteListId", id),
                new XElement("FavouriteListName", (string)favouritelist.Element("favouritelistname")),
                new XElement("MemberFavouriteChannels", favouritelist.Elements("favouritechannel").Select(x => new XElement("MemberFavouriteChannel",
                    new XElement("StationNumber", (string)x.Element("stationnumber")), new XElement("ChannelNumber", (string)x.Element("channelnumber"))))));
        }

        /// <summary>
        /// Writes the sent fields into the device record; fields not sent keep their values.
        /// </summary>
        private static XElement SetFields(XElement device, NameValueCollection query)
        {
            foreach (string name in query.AllKeys.Where(x => RECORD_FIELDS.Contains(x) || IXDAREL_FIELDS.Contains(x)))
            {
                (RECORD_FIELDS.Contains(name) ? device : device.Element("ixdaRel")).SetElementValue(name, query[name]);
            }
            return device;
        }

        private static string IdentityPoint(string ticket, Member member)
        {
            return new XElement("IdentityPoint", new XElement("Ticket", ticket), new XElement("Identity", member.Id)).ToString();
        }

        private XElement ConfigSet()
        {
            return new XElement("configset", GuideApplication(), new XElement("application", new XAttribute("name", "PrivoLors"),
                new XElement("base_url", _baseUrl), new XElement("forgot_password", _baseUrl + FORGOT_PASSWORD),
                new XElement("member_device_ixdareles", _baseUrl + "/v1/member/<member-id>/devices"),
                new XElement("member_ixdarel_binding", _baseUrl + "/v1/member/<member-id>/devices/<member-ixdarel-id>")),
                RemoteControlsApplication(), new XElement("application", new XAttribute("name", "SelleVan"), new XElement("fb_home_page", _baseUrl + ACCOUNT_HOME_PAGE)));
        }

        /// <summary>
        /// Reads a form body; values are unescaped, but a '+' stays a '+' since the client sends
        /// its text as it is.
        /// </summary>
        private static NameValueCollection Form(string body)
        {
            NameValueCollection form = new NameValueCollection();
            foreach (string pair in body.Split(new char[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int equals = pair.IndexOf('=');
                form.Add(equals < 0 ? pair : pair.Substring(0, equals), equals < 0 ? "" : Uri.UnescapeDataString(pair.Substring(equals + 1)));
            }
            return form;
        }
    }
}
