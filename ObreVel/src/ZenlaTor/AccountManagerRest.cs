/*
 * Talks to the account service over REST. Login and LoginAsync send credentials to the identity
 * point path under the inherited Url, and Validation sends a ticket to the ticket path. The device
 * methods read or change the member's device list using URL templates taken from the ConfigSet
 * application resource. Each call builds a RestRequest, sends it through the inherited SendRequest
 * or SendRequestAsync, and turns the RequestResult into a result object or a bare error code.
 * Outgoing device data is written by PutIxdarelInfoToRequest and incoming XML is read by
 * ParseIxdarelInfo, so the two must keep the same field names.
 */
using System;
using System.IO;
using System.Net;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Windows;
using System.Collections.Generic;
using ObreVel.Utilities;
using ObreVel.Core;
using SlingSDK.Core;
using SelleVan.ServiceConnector.Rest;

namespace ObreVel.ZenlaTor
{
    public class AccountManagerRest : ManagerRest
    {
        /// <summary>
        /// Appended to the inherited Url to form the login endpoint; TICKET_PATH does the same for
        /// ticket validation.
        /// </summary>
        private const string IDENTITYPOINT_PATH = "/v1/identitypoint";
        private const string TICKET_PATH = "/v1/ticket";

        /// <summary>
        /// Raised from LoginRequestCompleted when an asynchronous login finishes; with no
        /// subscriber the result is dropped.
        /// </summary>
        public event LoginCompletedEventHandler LoginCompleted;

        public AccountManagerRest()
        {
        }

        /// <summary>
        /// Blocks until the service answers. The result is built by FormLoginResult, so a non-Ok
        /// code comes back with an empty IdentityPoint rather than null.
        /// </summary>
        public LogInResult Login(string email, string password, bool openSession)
        {
            RestRequest request = FormLoginRequest(email, password, openSession);
            RequestResult requestResult = SendRequest(request);

            return FormLoginResult(requestResult);
        }

        /// <summary>
        /// Builds the same request as Login. The handler is attached before sending so that even a
        /// fast completion reaches it, and the result arrives only through LoginCompleted.
        /// </summary>
        public void LoginAsync(string email, string password, bool openSession)
        {
            RestRequest request = FormLoginRequest(email, password, openSession);
            request.RequestCompleted += new EventHandler<SingleEventArgs<RestRequest>>(LoginRequestCompleted);
            SendRequestAsync(request);
        }

        private void LoginRequestCompleted(Object sender, SingleEventArgs<RestRequest> e)
        {
            if (LoginCompleted != null)
            {
                // Unlike Login, the response goes through the inherited ProcessResponse rather
                // than FormLoginResult.
                LoginCompleted(this, new LoginCompletedEventArgs(ProcessResponse(e.Arg)));
            }
        }

        /// <summary>
        /// Sends the ticket with a fixed context and policy code. The body is deserialized whatever
        /// the error code, and exceptions from the deserializer are not caught here, unlike in
        /// FormLoginResult.
        /// </summary>
        public LogInResult Validation(string ticket)
        {
            string url = string.Format("{0}{1}", Url, TICKET_PATH);
            RestRequest restRequest = new RestRequest(url, RestRequestMethod.Create);
            restRequest.Parameters.Add("context", "SAC");
            restRequest.Parameters.Add("policy_code", "MAS");
            restRequest.Parameters.Add("ticket", ticket);

            RequestResult requestResult = SendRequest(restRequest);
            IdentityPoint idPoint = RestSerializer.Create().Deserialize(typeof(IdentityPoint), requestResult.Data) as IdentityPoint;

            return new LogInResult(requestResult.ErrorCode, idPoint);
        }

        /// <summary>
        /// Fills the &lt;member-id&gt; token of the configured list URL and sends a read that
        /// carries the ticket. The body is parsed even when the error code is not Ok, and an empty
        /// body yields an empty list.
        /// </summary>
        public GetIxdarelesResult GetUserIxdareles(string userId, string ticket)
        {
            string url = GetMemberIxdarelesURL();
            // Replace is a plain text swap: a template without the token is used unchanged, and a
            // missing config leaves the URL empty.
            url = url.Replace("<member-id>", userId);
            RestRequest request = new RestRequest(url, RestRequestMethod.Read, ticket);
            RequestResult response = SendRequest(request);

            return new GetIxdarelesResult(response.ErrorCode, ParseUserIxdareles(response.Data));
        }

        /// <summary>
        /// Looks the ConfigSet resource up on every call, so a later ConfigSet.Update is picked up.
        /// Returns an empty string when no such resource is found.
        /// </summary>
        public string GetMemberIxdarelesURL()
        {
            string MemberIxdarelesURL = "";
            ConfigSet config = Application.Current.TryFindResource("ConfigSet") as ConfigSet;
            if (config != null)
            {
                MemberIxdarelesURL = config.MemberIxdarelesUrl;
            }
            return MemberIxdarelesURL;
        }
        /// <summary>
        /// Same lookup as GetMemberIxdarelesURL, but for the single-binding template. Callers
        /// replace both &lt;member-id&gt; and &lt;member-ixdarel-id&gt; in it.
        /// </summary>
        public string GetMemberIxdarelBindingURL()
        {
            string MemberIxdarelBindingURL = "";
            ConfigSet config = Application.Current.TryFindResource("ConfigSet") as ConfigSet;
            if (config != null)
            {
                MemberIxdarelBindingURL = config.MemberIxdarelBindingUrl;
            }
            return MemberIxdarelBindingURL;
        }
        /// <summary>
        /// Returns only the error code and ignores the body. Example: userId 42 and ixdarelId 7
        /// turn a template ending in &lt;member-id&gt;/&lt;member-ixdarel-id&gt; into one ending
        /// in 42/7.
        /// </summary>
        public int DeleteIxdarel(string userId, string ticket, string ixdarelId)
        {
            string url = GetMemberIxdarelBindingURL();
            url = url.Replace("<member-id>", userId).Replace("<member-ixdarel-id>", ixdarelId);

            RestRequest request = new RestRequest(url, RestRequestMethod.Delete, ticket);
            RequestResult response = SendRequest(request);

            return response.ErrorCode;
        }

        /// <summary>
        /// Addresses the existing record by ixdarelInfo.Id in the binding URL and sends the full
        /// field set from PutIxdarelInfoToRequest, minus finderId.
        /// </summary>
        public int UpdateIxdarel(string userId, string ticket, IxdarelInfo ixdarelInfo)
        {
            string url = GetMemberIxdarelBindingURL();
            url = url.Replace("<member-id>", userId).Replace("<member-ixdarel-id>", ixdarelInfo.Id);

            RestRequest request = new RestRequest(url, RestRequestMethod.Create, ticket);

            PutIxdarelInfoToRequest(ixdarelInfo, request);
            request.Parameters.Remove("finderId"); // remove finderId, so that it is possible to modify finderId to null in service
            RequestResult response = SendRequest(request);

            return response.ErrorCode;
        }

        /// <summary>
        /// Sends the record to the member's list URL. Unlike UpdateIxdarel, finderId is kept and
        /// no record id goes into the URL.
        /// </summary>
        public int CreateIxdarel(string userId, string ticket, IxdarelInfo ixdarelInfo)
        {
            string url = GetMemberIxdarelesURL();
            url = url.Replace("<member-id>", userId);

            RestRequest request = new RestRequest(url, RestRequestMethod.Update, ticket);

            PutIxdarelInfoToRequest(ixdarelInfo, request);

            RequestResult response = SendRequest(request);

            return response.ErrorCode;
        }

        /// <summary>
        /// Static because it needs no instance state. Parse exceptions are swallowed and leave the
        /// empty IdentityPoint in place; if the deserializer returns another type, the as cast
        /// yields null instead.
        /// </summary>
        public static LogInResult FormLoginResult(RequestResult result)
        {
            IdentityPoint idPoint = new IdentityPoint();

            if (result.ErrorCode == ResultCode.Ok)
            {
                // parse response
                try
                {
                    idPoint = RestSerializer.Create().Deserialize(typeof(IdentityPoint), result.Data) as IdentityPoint;
                }
                catch
                {
                }
            }

            return new LogInResult(result.ErrorCode, idPoint);
        }
        private RestRequest FormLoginRequest(string email, string password, bool openSession)
        {
            string url = string.Format("{0}{1}", Url, IDENTITYPOINT_PATH);
            RestRequest restRequest = new RestRequest(url, RestRequestMethod.Create);
            restRequest.Parameters.Add("context", "SAC");
            // openSession only switches the policy_code value; every other field is the same in
            // both modes.
            restRequest.Parameters.Add("policy_code", openSession ? "SAS" : "MAS");
            restRequest.Parameters.Add("email_address", email);
            restRequest.Parameters.Add("password", password);

            // Within this class, only the login request gets the user's proxy settings.
            AppendProxyInfoToRequest(restRequest);

            return restRequest;
        }

        /// <summary>
        /// When direct connection is off, builds a WebProxy from the stored address, port, user
        /// name and decrypted password. Otherwise the Proxy is explicitly cleared.
        /// </summary>
        private void AppendProxyInfoToRequest(RestRequest webRequest)
        {
            // apply proxy
            if (!SelleVanSettings.Default.IsServicesDirectConnection)
            {
                WebProxy proxy = new WebProxy();

                // set uri
                proxy.Address = new Uri(string.Format("HTTP://{0}:{1}",
                    SelleVanSettings.Default.ServicesProxyAddress,
                    SelleVanSettings.Default.ServicesProxyPort));

                proxy.Credentials = new NetworkCredential(SelleVanSettings.Default.ServicesProxyUsername,
                    EncDec.Decrypt(SelleVanSettings.Default.ServicesProxyPassword, "ENCRYPTION_KEY_PLACEHOLDER"));

                webRequest.Proxy = proxy;
            }
            else
            {
                webRequest.Proxy = null;
            }
        }

        /// <summary>
        /// Writes the record as request parameters under the service's field names.
        /// ParseIxdarelInfo reads the same names back, so a rename here must be matched there and
        /// in IxdarelInfoData.
        /// </summary>
        private void PutIxdarelInfoToRequest(IxdarelInfo ixdarelInfo, RestRequest request)
        {
            // add cannonical data
            RestParameterCollection p = request.Parameters;

            p["finderId"] = ixdarelInfo.FinderId;
            p["displayName"] = ixdarelInfo.Name;
            p["username"] = ixdarelInfo.Username;
            // wanIpAddress is sent only for address-based records. lookupByFinderId below is the
            // opposite of UseAddress, so the service is told to use either the address or a finder
            // lookup.
            if (ixdarelInfo.UseAddress)
            {
                p["wanIpAddress"] = ixdarelInfo.IPAddress;
            }

            // Numbers go out as decimal text. ProductId is sent as productSignature, the same
            // element it is read back from.
            p["remoteViewingPort"] = ixdarelInfo.Port.ToString();
            p["lastIpAddress"] = ixdarelInfo.LastIPAddress;
            p["lastPort"] = ixdarelInfo.LastPort.ToString();
            p["lookupByFinderId"] = ixdarelInfo.UseAddress ? "false" : "true";

            p["productSignature"] = ixdarelInfo.ProductId.ToString();

            // The password goes under adminPassword when the user name is exactly admin
            // (case-sensitive) and under userPassword otherwise. It is encoded by
            // SlingCore.EncodeString, and ParseIxdarelInfo decodes it with DecodeString.
            string pwdKey = (ixdarelInfo.Username == "admin") ? "adminPassword" : "userPassword";
            string pwdValue = SlingCore.EncodeString(null, ixdarelInfo.Password);

            p[pwdKey] = pwdValue;
        }

        /// <summary>
        /// Returns an empty list for an empty body. Each memberixdarel node is parsed on its own,
        /// and a node that fails yields null and is skipped, so one bad record does not drop the
        /// rest.
        /// </summary>
        private List<IxdarelInfo> ParseUserIxdareles(Stream data)
        {
            List<IxdarelInfo> IxdarelInfoList = new List<IxdarelInfo>();
            if (data.Length > 0)
            {
                XmlDocument doc = new XmlDocument();
                // Clearing XmlResolver stops the loader from fetching external DTDs or entities
                // named in the response.
                doc.XmlResolver = null;
                doc.Load(data);

                // Only memberixdarel elements directly under a memberixdareles root are taken;
                // any other root gives an empty list.
                string xpath = "/memberixdareles/memberixdarel";
                XmlNodeList nodeList = doc.SelectNodes(xpath);

                foreach (XmlNode node in nodeList)
                {
                    IxdarelInfo ixdaRel = ParseIxdarelInfo(node);
                    if (ixdaRel != null)
                    {
                        IxdarelInfoList.Add(ixdaRel);
                    }
                }
            }
            return IxdarelInfoList;
        }

        private IxdarelInfo ParseUserIxdarel(Stream data)
        {
            IxdarelInfo ixdaRel = new IxdarelInfo();

            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(data);

            string xpath = "/memberixdarel";
            XmlNode nodeResult = doc.SelectSingleNode(xpath);

            if (nodeResult != null)
            {
                 ixdaRel = ParseIxdarelInfo(nodeResult);
            }

            return ixdaRel;
        }

        /// <summary>
        /// Deserializes the node into IxdarelInfoData and copies it into a IxdarelInfo. Null
        /// strings become empty ones and an empty user name becomes admin. Any exception returns
        /// null, which the list parser skips.
        /// </summary>
        private IxdarelInfo ParseIxdarelInfo(XmlNode memberIxdarelNode)
        {
            IxdarelInfo IxdarelInfo = new IxdarelInfo();
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(IxdarelInfoData));
                IxdarelInfoData IxdarelInfoData =
                    (IxdarelInfoData)serializer.Deserialize(new XmlTextReader(new StringReader(memberIxdarelNode.OuterXml)));

                // lookupByFinderId is re-read from the raw text. Anything other than a
                // case-insensitive False, including missing text, gives true, which makes
                // UseAddress false.
                string cText = DataHelpers.GetChildNodeText(memberIxdarelNode, "lookupByFinderId");
                IxdarelInfoData.lookupByFinderId = (string.Compare(cText, bool.FalseString, true) != 0);

                IxdarelInfo.Id = IxdarelInfoData.memberIxdaRelId;
                IxdarelInfo.Name = IxdarelInfoData.displayName;
                IxdarelInfo.Username = string.IsNullOrEmpty(IxdarelInfoData.username) ? "admin" : IxdarelInfoData.username;

                string sPwd = (IxdarelInfo.Username == "admin") ? IxdarelInfoData.adminPassword : IxdarelInfoData.userPassword;
                if (sPwd == null)
                {
                    sPwd = String.Empty;
                }
                string pwdValue = sPwd;
                // If decoding returns null, the stored text is kept as the password as it is.
                string decodedPwd = SlingCore.DecodeString(null, pwdValue);
                if (decodedPwd != null)
                {
                    IxdarelInfo.Password = decodedPwd;
                }
                else
                {
                    IxdarelInfo.Password = pwdValue;
                }
                IxdarelInfo.IPAddress = (IxdarelInfoData.wanIpAddress != null) ? IxdarelInfoData.wanIpAddress : "";
                IxdarelInfo.Port = DataHelpers.ParseInt(IxdarelInfoData.remoteViewingPort);
                IxdarelInfo.UseAddress = !IxdarelInfoData.lookupByFinderId;

                // A missing ixdaRel child is replaced by an empty IxdaRelData, so the fields
                // below fall back to empty strings instead of throwing.
                IxdarelInfoData.IxdaRelData ixdaRelData = IxdarelInfoData.ixdaRel != null ?
                                IxdarelInfoData.ixdaRel : new IxdarelInfoData.IxdaRelData();

                IxdarelInfo.FinderId = ixdaRelData.finderId != null ? ixdaRelData.finderId : "";
                IxdarelInfo.LastIPAddress = ixdaRelData.lastIpAddress != null ? ixdaRelData.lastIpAddress : "";
                IxdarelInfo.MacAddress = ixdaRelData.macAddress != null ? ixdaRelData.macAddress : "";
                IxdarelInfo.LastPort = DataHelpers.ParseInt(ixdaRelData.lastPort);
                IxdarelInfo.ProductId = DataHelpers.ParseInt(ixdaRelData.productSignature);
            }
            catch (Exception)
            {
                return null;
            }

            return IxdarelInfo;
        }
        #region Data classes

        /// <summary>
        /// XML shape of one memberixdarel record as XmlSerializer reads it; field names must match
        /// the element names exactly.
        /// </summary>
        [XmlRoot("memberixdarel")]
        public class IxdarelInfoData
        {
            public string memberIxdaRelId;
            public string displayName;
            public string username;
            public string adminPassword;
            public string userPassword;
            public string wanIpAddress;      
            public string remoteViewingPort;
            /// <summary>
            /// Filled by the serializer, then overwritten in ParseIxdarelInfo from the raw element
            /// text.
            /// </summary>
            public bool lookupByFinderId;
            public IxdaRelData ixdaRel;

            [XmlRoot("ixdaRel")]
            public class IxdaRelData
            {
                public string ixdaRelId;
                public string finderId;
                public string lastIpAddress;
                public string lastPort;
                public string productSignature;
                public string macAddress;
            }
        }

        #endregion
    }
}
