/*
 * Builds and sends REST calls that read and change a member's favourite channel lists in two
 * forms: device-scoped lists addressed by finder, input and lineup ids, and member-level shortcut
 * favourites handled by the NonUSA methods. It also covers a country's shortcut channel list and
 * the default shortcut favourite of a device input. Each public operation follows one route: a
 * private request builder fills a path template, picks the HTTP verb and sets the body. The
 * request then goes through the inherited SendRequest or SendRequestAsync, and a Create…Result
 * method turns the RequestResult into a typed result. Async methods attach the caller's handler to
 * RequestCompleted before sending. No state is kept between calls; every id and the ticket arrive
 * as arguments.
 */
using System;
using SelleVan.ServiceConnector.Rest;
using System.Xml;
using ObreVel.Controls;
using ObreVel.Utilities;


namespace ObreVel.ZenlaTor
{
    /// <summary>
    /// Derives from ManagerRest and uses its Url, SendRequest, SendRequestAsync and
    /// ProcessResponse; every field here is a constant, so an instance holds no per-call state.
    /// </summary>
    class FavoritesManagerRest:ManagerRest
    {
        /// <summary>
        /// The Form…Path methods append these templates to the inherited Url and replace each
        /// angle-bracket placeholder literally. Device-scoped templates need member, finder, input
        /// and lineup ids, while the NonUSA ones need only the member id and, for a single list,
        /// the favourite id.
        /// </summary>
        private const string FAVORITE_PATH = "/v1/member/<member-id>/device/ixdarel/<finder-id>/input/<input-id>/lineup/<lineup-id>/channels/favourites/<favourite-id>";
        private const string FAVORITES_PATH = "/v1/member/<member-id>/device/ixdarel/<finder-id>/input/<input-id>/lineup/<lineup-id>/channels/favourites";
        private const string FAVORITES_PATH_NON_USA = "/v1/member/<member-id>/shortcut/favourites";
        private const string FAVORITE_PATH_NON_USA = "/v1/member/<member-id>/shortcut/favourite/<favourite-id>";
        /// <summary>
        /// Unlike the other templates this one is absolute and is never prefixed with Url;
        /// FormLogosPathNonUSA uses it only when the ConfigSet resource yields no address.
        /// </summary>
        private const string LOGOS_PATH_NON_USA = "https://secure.tvservice.example/tvservices/rest/v1/country/<country-id>/shortcut/channels";
        /// <summary>
        /// Names the default shortcut favourite of one device input; the same filled path is read
        /// with GET and changed with POST, PUT or DELETE by SetDefaultFavListSelNonEPG.
        /// </summary>
        private const string DEFAULT_SEL_FAVORITE_NON_EPG = "/v1/member/<member-id>/device/ixdarel/<finder-id>/input/<input-id>/shortcut/favourite";

        /// <summary>
        /// Element names used only by PutFavoritesGroupToRequest to build the XML body of
        /// device-scoped create and update calls.
        /// </summary>
        const string FAVORITE_LIST = "favouritelist";
        const string FAVORITE_LIST_NAME = "favouritelistname";
        const string FAVORITE_CHANNEL = "favouritechannel";
        const string STATION_NUMBER = "stationnumber";
        const string CHANNEL_NUMBER = "channelnumber";
		public FavoritesManagerRest()
        {
        }

        #region Favorites Groups
        /// <summary>
        /// Blocking variant: SendRequest waits for the response, then the same builder the async
        /// path uses converts it, so both paths return an empty list object next to the error code
        /// on failure.
        /// </summary>
        public GetFavoriteChannelListsResult GetFavoritesGroups(string userId, string ticket,string finderId, string inputId, string lineupId)
        {
            RestRequest request = GetFavoritesGroupsRequest(userId, ticket, finderId, inputId, lineupId);
            RequestResult result = SendRequest(request);
            return CreateGetFavoritesGroupsResult(result);
        }

        /// <summary>
        /// The handler is subscribed before SendRequestAsync so that a completion raised during or
        /// right after sending still reaches it; with a null handler the request is still sent and
        /// its outcome is dropped. Every async method below repeats this shape.
        /// </summary>
        public void GetFavoritesGroupsAsync(string userId, string ticket, string finderId, string inputId, string lineupId, GetFavoritesGroupsCompletedHandler handler)
        {
            RestRequest request = GetFavoritesGroupsRequest(userId, ticket, finderId, inputId, lineupId);
            if (handler != null)
            {
                request.RequestCompleted += delegate(object sender, SingleEventArgs<RestRequest> arg)
                {
                    handler(sender, CreateGetFavoritesGroupsResult(ProcessResponse(arg.Arg)));
                };
            }
            SendRequestAsync(request);
        }


        /// <summary>
        /// Member-level shortcut favourites need no device, input or lineup ids, and the response
        /// is deserialized as MemberShortcutFavourites instead of MemberFavouriteChannelLists.
        /// </summary>
        public void GetFavoritesGroupsAsyncNON_USA(string userId, string ticket, GetMemberShortcutFavouritesCompletedHandler handler)
        {
            RestRequest request = GetFavoritesGroupsRequestNonUSA(userId, ticket);
            if (handler != null)
            {
                request.RequestCompleted += delegate(object sender, SingleEventArgs<RestRequest> arg)
                {
                    handler(sender, CreateGetFavoritesGroupsResultNonUSA(ProcessResponse(arg.Arg)));
                };
            }
            SendRequestAsync(request);
        }

      
        /// <summary>
        /// Returns an absolute address, not a Url-based one. Example: country 44 turns
        /// "…/country/&lt;country-id&gt;/shortcut/channels" into "…/country/44/shortcut/channels";
        /// a configured address without the placeholder comes back unchanged.
        /// </summary>
        private string FormLogosPathNonUSA(int countryID)
        {
            // The config set's TVServices/shortcut_channels, or the given address when it names none
            ObreVel.Core.ConfigSet config = System.Windows.Application.Current.TryFindResource("ConfigSet") as ObreVel.Core.ConfigSet;
            // The ?? covers both a missing ConfigSet resource and a config that returns null for
            // the key.
            string retVal = (config != null ? config.GetStringURL("TVServices", "shortcut_channels") : null) ?? LOGOS_PATH_NON_USA;
            retVal = retVal.Replace("<country-id>", countryID.ToString());
            return retVal;
        }

        private RestRequest GetLogosRequestNonUSA(string ticket, int countryID)
        {
            string requestPath = FormLogosPathNonUSA(countryID);
            return new RestRequest(requestPath, RestRequestMethod.Get, ticket);
        }
        /// <summary>
        /// Fetches the country's ShortcutChannels asynchronously; the ticket travels with the
        /// request, but no member id is part of the address.
        /// </summary>
        public void GetLogosCollectionAsyncNON_USA(string ticket, int countryID, GetMemberShortcutLogosCompletedHandler handler)
        {
            RestRequest request = GetLogosRequestNonUSA(ticket, countryID);
            if (handler != null)
            {
                request.RequestCompleted += delegate(object sender, SingleEventArgs<RestRequest> arg)
                {
                    handler(sender, CreateGetLogosCollectionResult(ProcessResponse(arg.Arg)));
                };
            }
            SendRequestAsync(request);
        }

        /// <summary>
        /// A non-OK result or a deserialization exception keeps the freshly created empty
        /// ShortcutChannels, so the handler gets an empty object next to the error code. After a
        /// swallowed parse failure the code still reads OK while the content is empty. A
        /// deserializer result of another type becomes null through the as cast.
        /// </summary>
        GetMemberShortcutLogosResult CreateGetLogosCollectionResult(RequestResult result)
        {
            ShortcutChannels sLogos = new ShortcutChannels();
            if (result.IsOk)
            {
                try
                {
                    sLogos = RestSerializer.Create().Deserialize(typeof(ShortcutChannels),
                           result.Data) as ShortcutChannels;
                }
                catch (Exception)
                { }
            }

            return new GetMemberShortcutLogosResult(result.ErrorCode, sLogos);
        }

        /// <summary>
        /// GET on the lineup's favourites collection; AddFavoritesGroupRequest POSTs to the same
        /// path to create a list.
        /// </summary>
        RestRequest GetFavoritesGroupsRequest(string userId, string ticket, string finderId, string inputId, string lineupId)
        {
            string requestPath = FormFavoritesPath(userId, ticket, finderId, inputId, lineupId);
            return new RestRequest(requestPath, RestRequestMethod.Get, ticket);
        }


        /// <summary>
        /// GET on the member's shortcut favourites collection; AddFavoritesGroupRequest_NonUSA
        /// POSTs to the same path.
        /// </summary>
        RestRequest GetFavoritesGroupsRequestNonUSA(string userId, string ticket)
        {
            string requestPath = FormFavoritesPathNonUSA(userId, ticket);
            return new RestRequest(requestPath, RestRequestMethod.Get, ticket);
        }


        /// <summary>
        /// Same fallback as CreateGetLogosCollectionResult: a non-OK result or unparsable data
        /// leaves an empty MemberFavouriteChannelLists, and a parse failure still carries the OK
        /// code.
        /// </summary>
        GetFavoriteChannelListsResult CreateGetFavoritesGroupsResult(RequestResult result)
        {
            MemberFavouriteChannelLists favoriteChannelsLists = new MemberFavouriteChannelLists();
            if (result.IsOk)
            {
                try
                {
                    favoriteChannelsLists = RestSerializer.Create().Deserialize(typeof(MemberFavouriteChannelLists),
                           result.Data) as MemberFavouriteChannelLists;
                }
                catch
                { }
            }

            return new GetFavoriteChannelListsResult(result.ErrorCode, favoriteChannelsLists);
        }

        /// <summary>
        /// Same fallback for shortcut favourites: the empty MemberShortcutFavourites survives a
        /// non-OK result or a swallowed deserialization exception.
        /// </summary>
        GetMemberShortcutFavouritesResult CreateGetFavoritesGroupsResultNonUSA(RequestResult result)
        {
            MemberShortcutFavourites msFavs = new MemberShortcutFavourites();
            if (result.IsOk)
            {
                try
                {
                    msFavs = RestSerializer.Create().Deserialize(typeof(MemberShortcutFavourites),
                           result.Data) as MemberShortcutFavourites;
                }
                catch (Exception)
                { }
            }

            return new GetMemberShortcutFavouritesResult(result.ErrorCode, msFavs);
        }

        /// <summary>
        /// The true flag makes CreateAddFavoritesGroupResult read the new id from favouriteListId.
        /// It is also passed to the handler, whose delegate type is shared with the NonUSA variant,
        /// so the handler can tell the two kinds of list apart.
        /// </summary>
        public void AddFavoritesGroupAsync(string userId, string ticket, string finderId, string inputId, string lineupId, FavoriteGroup group, AddFavoritesGroupCompletedHandler handler)
        {
            RestRequest request = AddFavoritesGroupRequest(userId, ticket, finderId, inputId, lineupId,group);
            if (handler != null)
            {
                request.RequestCompleted += delegate(object sender, SingleEventArgs<RestRequest> arg)
                {
                    handler(sender, CreateAddFavoritesGroupResult(group,ProcessResponse(arg.Arg), true), true);
                };
            }
            SendRequestAsync(request);
        }

        /// <summary>
        /// The false flag makes the result builder read memberShortcutFavouriteId. Only the group
        /// name is sent; channels of a shortcut favourite go through the /channels path built by
        /// UpdateFavoritesGroupRequestNonUSA.
        /// </summary>
        public void AddFavoritesGroupAsync_NonUSA(string userId, string ticket, string finderId, string inputId, string lineupId, FavoriteGroup group, AddFavoritesGroupCompletedHandler handler)
        {
            RestRequest request = AddFavoritesGroupRequest_NonUSA(userId, ticket, finderId, inputId, lineupId, group);
            if (handler != null)
            {
                request.RequestCompleted += delegate(object sender, SingleEventArgs<RestRequest> arg)
                {
                    handler(sender, CreateAddFavoritesGroupResult(group, ProcessResponse(arg.Arg), false), false);
                };
            }
            SendRequestAsync(request);
        }

        /// <summary>
        /// POST to the collection path; PutFavoritesGroupToRequest turns the group's name and
        /// channels into the XML body.
        /// </summary>
        RestRequest AddFavoritesGroupRequest(string userId, string ticket, string finderId, string inputId, string lineupId, FavoriteGroup group)
        {
            string requestPath = FormFavoritesPath(userId, ticket, finderId, inputId, lineupId);
            RestRequest request = new RestRequest(requestPath, RestRequestMethod.Post, ticket);
            return PutFavoritesGroupToRequest(group,request);
        }

        /// <summary>
        /// POST to the member's shortcut collection with a form-encoded description as the whole
        /// body.
        /// </summary>
        RestRequest AddFavoritesGroupRequest_NonUSA(string userId, string ticket, string finderId, string inputId, string lineupId, FavoriteGroup group)
        {
            string requestPath = FormFavoritesPathNonUSA(userId, ticket);
            RestRequest request = new RestRequest(requestPath, RestRequestMethod.Post, ticket);
            return PutAddFavoriteGroupToRequest_NonUSA(group, request);
        }

        /// <summary>
        /// The handler receives only the id string, which is empty when the result is not OK, the
        /// element is missing or the response cannot be read.
        /// </summary>
        public void GetDefaultFavListSelNonEPG_Async(string userId, string ticket,string finderId,
                string inputId,DefaultFavListSelNonEPG_CompletedHandler handler)
        {
            RestRequest request = GetDefaultFavListSelNonEPG(userId, ticket, finderId, inputId);
            if (handler != null)
            {
                request.RequestCompleted += delegate(object sender, SingleEventArgs<RestRequest> arg)
                {
                    handler(sender, CreateDefaultFavListSelNonEPGResult(ProcessResponse(arg.Arg)));
                };
            }
            SendRequestAsync(request);
           
        }

        /// <summary>
        /// The handler gets the raw RequestResult; the verb sent depends on the two ids, as chosen
        /// in SetDefaultFavListSelNonEPG.
        /// </summary>
        public void SetDefaultFavListSelNonEPG_Async(string userId, string ticket, string finderId,
               string inputId, string oldDefFavID,string CurrSelFavoriteGroupID, SetDefaultFavListSelNonEPG_CompletedHandler handler)
        {
            RestRequest request = SetDefaultFavListSelNonEPG(userId, ticket, finderId, inputId, oldDefFavID, CurrSelFavoriteGroupID);
            if (handler != null)
            {
                request.RequestCompleted += delegate(object sender, SingleEventArgs<RestRequest> arg)
                {
                    handler(sender, ProcessResponse(arg.Arg));
                };
            }
            SendRequestAsync(request);
        }

        RestRequest GetDefaultFavListSelNonEPG(string userId, string ticket, string finderId, string inputId)
        {
            string requestPath = FormDefFavSelPath(userId, ticket, finderId, inputId);
            RestRequest request = new RestRequest(requestPath, RestRequestMethod.Get, ticket);
            return request;
        }

        /// <summary>
        /// An empty CurrSelFavoriteGroupID sends DELETE with no body. Otherwise an empty
        /// oldDefFavID sends POST and any other value sends PUT, both with a form body naming the
        /// new id. Example: old "", current "17" gives POST "memberShortcutFavouriteId=17"; old
        /// "17", current "23" gives PUT "memberShortcutFavouriteId=23". The tests compare with ""
        /// only, so a null id takes the non-empty branch.
        /// </summary>
        RestRequest SetDefaultFavListSelNonEPG(string userId, string ticket,string finderId, string inputId,string oldDefFavID,string CurrSelFavoriteGroupID)
        {
            string requestPath = FormDefFavSelPath(userId, ticket, finderId, inputId);
            
            RestRequest request = null;
            if (CurrSelFavoriteGroupID == "")
            {
                request = new RestRequest(requestPath, RestRequestMethod.Delete, ticket);
            }
            else
            {
                request = new RestRequest(requestPath, oldDefFavID == "" ?
                    RestRequestMethod.Post : RestRequestMethod.Put, ticket);
                request.RequestBody = "memberShortcutFavouriteId=" + CurrSelFavoriteGroupID;
            }
            return request;
        }

        /// <summary>
        /// Reads the text of the first memberShortcutFavouriteId element. Any exception, such as
        /// malformed XML or an element with no text child, whose FirstChild is then null, is caught
        /// and yields "", as does a non-OK result.
        /// </summary>
        string CreateDefaultFavListSelNonEPGResult(RequestResult result)
        {
            string favGroupId = "";
            
            try
            {
                if (result.IsOk)
                {
                    XmlDocument doc = new XmlDocument();
                    // With no resolver, XmlDocument does not fetch external DTDs or entities that
                    // the response refers to.
                    doc.XmlResolver = null;
                    doc.Load(result.Data);
                    XmlNode idNode = null;
                    idNode = doc.GetElementsByTagName("memberShortcutFavouriteId").Item(0);
                    if (idNode != null)
                    {
                        favGroupId = idNode.FirstChild.Value;
                    }
                }
                return favGroupId;
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// EPGFav picks the element holding the new id: favouriteListId for device-scoped lists,
        /// memberShortcutFavouriteId for shortcut favourites; only the first match counts. There is
        /// no try/catch here, so malformed XML or an id element without text throws out of the
        /// RequestCompleted delegate instead of giving an empty id.
        /// </summary>
        AddFavoriteGroupResult CreateAddFavoritesGroupResult(FavoriteGroup group, RequestResult result, bool EPGFav)
        {
            string favoriteId = "";
            if (result.IsOk)
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.Load(result.Data);
                XmlNode idNode = null;
                if (EPGFav)
                {
                    idNode = doc.GetElementsByTagName("favouriteListId").Item(0);
                }
                else
                {
                    idNode = doc.GetElementsByTagName("memberShortcutFavouriteId").Item(0);
                }
                if (idNode != null)
                {
                    favoriteId = idNode.FirstChild.Value;
                }
            }
            // The group passed in is handed back unchanged together with the server-assigned id;
            // on a non-OK result the id is empty.
            return new AddFavoriteGroupResult(result.ErrorCode, favoriteId,group);
        }

        /// <summary>
        /// Blocking delete that reports only success; the error code itself is not returned.
        /// </summary>
        public bool RemoveFavoritesGroup(string userId, string ticket, string finderId, string inputId, string lineupId, FavoriteGroup group)
        {
            RestRequest request = RemoveFavoritesGroupRequest(userId, ticket, finderId, inputId, lineupId, group);
            RequestResult requestResult = SendRequest(request);
            return requestResult.IsOk;
        }

        public void RemoveFavoritesGroupAsync(string userId, string ticket, string finderId, string inputId, string lineupId, FavoriteGroup group, RemoveFavoritesGroupCompletedHandler handler)
        {
            RestRequest request = RemoveFavoritesGroupRequest(userId, ticket, finderId, inputId, lineupId, group);
            if (handler != null)
            {
                request.RequestCompleted += delegate(object sender, SingleEventArgs<RestRequest> arg)
                {
                    handler(sender, ProcessResponse(arg.Arg));
                };
            }
            SendRequestAsync(request);
        }

        /// <summary>
        /// Deletes a member-level shortcut favourite; the handler receives the raw RequestResult.
        /// </summary>
        public void RemoveFavoritesGroupAsync_NonUSA(string userId, string ticket, string finderId, string inputId, string lineupId, FavoriteGroup group, RemoveFavoritesGroupCompletedHandler handler)
        {
            RestRequest request = RemoveFavoritesGroupRequest_NonUSA(userId, ticket, finderId, inputId, lineupId, group);
            if (handler != null)
            {
                request.RequestCompleted += delegate(object sender, SingleEventArgs<RestRequest> arg)
                {
                    handler(sender, ProcessResponse(arg.Arg));
                };
            }
            SendRequestAsync(request);
        }

        /// <summary>
        /// Shortcut favourites are deleted at their own member-level path, and the id is repeated
        /// in a form body as well as in the path.
        /// </summary>
        RestRequest RemoveFavoritesGroupRequest_NonUSA(string userId, string ticket, string finderId, string inputId, string lineupId, FavoriteGroup group)
        {
            string requestPath = FormFavoritePathNonUSA(userId, ticket, group.Id);
            RestRequest request = new RestRequest(requestPath, RestRequestMethod.Delete, ticket);
            request.RequestBody = "memberShortcutFavouriteId=" + group.Id.ToString();
            return request;
        }

        /// <summary>
        /// DELETE on the single-list path, with no body.
        /// </summary>
        RestRequest RemoveFavoritesGroupRequest(string userId, string ticket, string finderId, string inputId, string lineupId, FavoriteGroup group)
        {
            string requestPath = FormFavoritePath(userId, ticket, finderId, inputId, lineupId, group.Id);
            RestRequest request = new RestRequest(requestPath, RestRequestMethod.Delete, ticket);
            return request;
        }

        /// <summary>
        /// Blocking PUT that sends the group's whole name and channel set as XML; it returns only
        /// whether the call succeeded.
        /// </summary>
        public bool UpdateFavoritesGroup(string userId, string ticket, string finderId, string inputId, string lineupId, FavoriteGroup group)
        {
            RestRequest request = UpdateFavoritesGroupRequest(userId, ticket, finderId, inputId, lineupId, group);
            RequestResult requestResult = SendRequest(request);
            return requestResult.IsOk;
        }

        public void UpdateFavoritesGroupAsync(string userId, string ticket, string finderId, string inputId, string lineupId, FavoriteGroup group, UpdateFavoritesGroupCompletedHandler handler)
        {
            RestRequest request = UpdateFavoritesGroupRequest(userId, ticket, finderId, inputId, lineupId, group);
            if (handler != null)
            {
                request.RequestCompleted += delegate(object sender, SingleEventArgs<RestRequest> arg)
                {
                    handler(sender, ProcessResponse(arg.Arg));
                };
            }
            SendRequestAsync(request);
        }

        /// <summary>
        /// The handler receives the raw RequestResult. Both body strings go out exactly as the
        /// caller formatted them.
        /// </summary>
        public void UpdateFavoritesGroupAsyncNonUSA(string userId, string ticket, string finderId, string inputId, 
                            string lineupId, FavoriteGroup group, string updatedChannelList, string addChannelRequestBody, UpdateFavoritesGroupCompletedHandler handler)
        {
            RestRequest request = UpdateFavoritesGroupRequestNonUSA(userId, ticket, finderId, inputId, lineupId, group, updatedChannelList, addChannelRequestBody);
            if (handler != null)
            {
                request.RequestCompleted += delegate(object sender, SingleEventArgs<RestRequest> arg)
                {
                    handler(sender, ProcessResponse(arg.Arg));
                };
            }
            SendRequestAsync(request);
        }

        RestRequest UpdateFavoritesGroupRequest(string userId, string ticket, string finderId, string inputId, string lineupId, FavoriteGroup group)
        {
            string requestPath = FormFavoritePath(userId, ticket, finderId, inputId, lineupId, group.Id);
            RestRequest request = new RestRequest(requestPath, RestRequestMethod.Put, ticket);
            request = PutFavoritesGroupToRequest(group, request);
            return request;
        }

        /// <summary>
        /// Targets the list's "/channels" sub-path. A non-null updatedChannelList selects PUT with
        /// that string as the body; null selects POST with addChannelRequestBody. Example: (null,
        /// "x") sends POST with body "x", and an empty updatedChannelList still counts as non-null
        /// and is sent with PUT.
        /// </summary>
        RestRequest UpdateFavoritesGroupRequestNonUSA(string userId, string ticket, string finderId, string inputId,
                    string lineupId, FavoriteGroup group, string updatedChannelList, string addChannelRequestBody)
        {
            string requestPath = FormFavoritePathNonUSA(userId, ticket, group.Id);
            requestPath = requestPath + "/channels";
            RestRequest request = new RestRequest(requestPath, (updatedChannelList != null) ? RestRequestMethod.Put : RestRequestMethod.Post, ticket);

            if (updatedChannelList != null)
            {
                request.RequestBody = updatedChannelList;
            }
            else
            {
                request.RequestBody = addChannelRequestBody;
            }
            return request;
        }

        /// <summary>
        /// A null group leaves the request without a body and returns it as it came. The list
        /// element is created by doc but never added to it; OuterXml of the detached element still
        /// serialises it with all its children.
        /// </summary>
        RestRequest PutFavoritesGroupToRequest(FavoriteGroup group, RestRequest request)
        {
            if (group != null)
            {
                XmlDocument doc = new XmlDocument();
                XmlElement xeFavList = doc.CreateElement("", FAVORITE_LIST, "");
                DataHelpers.AppendChild(xeFavList, "", FAVORITE_LIST_NAME, "", group.Name);

                for (int chanIndex = 0; chanIndex < group.Channels.Count; chanIndex++)
                {
                    // Each channel entry must join a station number and a channel number with '_':
                    // "1001_7" gives station "1001" and channel "7". An entry without '_' makes
                    // stationAndChan[1] throw IndexOutOfRangeException, and parts after a second
                    // '_' are ignored.
                    string[] stationAndChan = group.Channels[chanIndex].Split('_');
                    XmlElement xeFavChan = DataHelpers.AppendChild(xeFavList, "", FAVORITE_CHANNEL, "");
                    DataHelpers.AppendChild(xeFavChan,"", STATION_NUMBER, "",stationAndChan[0]);
                    DataHelpers.AppendChild(xeFavChan, "", CHANNEL_NUMBER, "",stationAndChan[1]);
                    
                }

                request.RequestBody= xeFavList.OuterXml;
            }
            
            return request;
        }

        RestRequest PutAddFavoriteGroupToRequest_NonUSA(FavoriteGroup group, RestRequest request)
        {
            if (group != null)
            {
                // EscapeDataString percent-encodes the name so spaces and '&' cannot break the
                // form body: "News & Sport" becomes "description=News%20%26%20Sport".
                request.RequestBody = "description=" + Uri.EscapeDataString(group.Name);
            }

            return request;
        }


        /// <summary>
        /// Example: userId "m1" and lineupId "L9" give Url +
        /// "/v1/member/m1/device/ixdarel/&lt;normalized
        /// finder&gt;/input/&lt;input&gt;/lineup/L9/channels/favourites". Only the finder id is
        /// transformed; other ids are inserted unescaped, so an id containing '/' or '?' changes
        /// the shape of the path.
        /// </summary>
        string FormFavoritesPath(string userId, string ticket, string finderId, string inputId, string lineupId)
        {
            string path = string.Format("{0}{1}", Url, FAVORITES_PATH);
            path = path.Replace("<member-id>", userId);
            path = path.Replace("<finder-id>", DataHelpers.NormalizeFinderId(finderId));
            path = path.Replace("<input-id>", inputId);
            path = path.Replace("<lineup-id>", lineupId);
            return path;
        }

        /// <summary>
        /// Same replacement scheme without a lineup id; GetDefaultFavListSelNonEPG and
        /// SetDefaultFavListSelNonEPG share the result.
        /// </summary>
        string FormDefFavSelPath(string userId, string ticket, string finderId, string inputId)
        {
            string path = string.Format("{0}{1}", Url, DEFAULT_SEL_FAVORITE_NON_EPG);
            path = path.Replace("<member-id>", userId);
            path = path.Replace("<finder-id>", DataHelpers.NormalizeFinderId(finderId));
            path = path.Replace("<input-id>", inputId);
            return path;
        }

        /// <summary>
        /// Fills the single-list template used for GET, PUT and DELETE of one device-scoped list;
        /// favouriteId is inserted unescaped like the other ids.
        /// </summary>
        string FormFavoritePath(string userId, string ticket, string finderId, string inputId, string lineupId, string favouriteId)
        {
            string path = string.Format("{0}{1}", Url, FAVORITE_PATH);
            path = path.Replace("<member-id>", userId);
            path = path.Replace("<finder-id>", DataHelpers.NormalizeFinderId(finderId));
            path = path.Replace("<input-id>", inputId);
            path = path.Replace("<lineup-id>", lineupId);
            path = path.Replace("<favourite-id>", favouriteId);
            return path;
        }

        /// <summary>
        /// Example: userId "m1" and favouriteId "5" give Url +
        /// "/v1/member/m1/shortcut/favourite/5"; UpdateFavoritesGroupRequestNonUSA appends
        /// "/channels" to this.
        /// </summary>
        string FormFavoritePathNonUSA(string userId, string ticket, string favouriteId)
        {
            string path = string.Format("{0}{1}", Url, FAVORITE_PATH_NON_USA);
            path = path.Replace("<member-id>", userId);
            path = path.Replace("<favourite-id>", favouriteId);
            return path;
        }
        /// <summary>
        /// Only the member id is filled; add and list calls for shortcut favourites share this
        /// path.
        /// </summary>
        string FormFavoritesPathNonUSA(string userId, string ticket)
        {
            string path = string.Format("{0}{1}", Url, FAVORITES_PATH_NON_USA);
            path = path.Replace("<member-id>", userId);
            return path;
        }

        #endregion

        #region get favorite
        /// <summary>
        /// Blocking fetch of one device-scoped list. It tests ErrorCode == ResultCode.Ok and has no
        /// try/catch, so a deserialization exception reaches the caller where the other result
        /// builders fall back to an empty object.
        /// </summary>
        public GetFavoriteChannelListResult GetFavoriteGroup(string userId, string ticket, string finderId, string inputId, string lineupId, string favoriteId)
        {
            string requestPath = FormFavoritePath(userId, ticket, finderId, inputId, lineupId,favoriteId);
            RestRequest request = new RestRequest(requestPath, RestRequestMethod.Get, ticket);
            RequestResult result = SendRequest(request);
            MemberFavouriteChannelList memberFavoriteChannelList = new MemberFavouriteChannelList();
            if (result.ErrorCode == ResultCode.Ok)
            {
                memberFavoriteChannelList = RestSerializer.Create().Deserialize(typeof(MemberFavouriteChannelList),
                       result.Data) as MemberFavouriteChannelList;
            }
            return new GetFavoriteChannelListResult(result.ErrorCode,memberFavoriteChannelList);            
        }
        #endregion
    }
}
