/*
 * Talks to the clip web service for one member. Each public operation builds a RestRequest from
 * the inherited Url plus a fixed path, sends it through SendRequest or SendRequestAsync, and turns
 * the RequestResult into a typed result object. The sync and async variants share the same request
 * builder and result factory, so both paths give the same kind of result. The async one differs
 * only in wiring the caller's handler to the request's RequestCompleted event before sending.
 * Listing clips deserializes a MemberClips body, adding metadata returns the new clip id as text,
 * and adding an asset returns only an error code.
 */
using SelleVan.ServiceConnector.Rest;
using ObreVel.Core;
using System;
using System.Text;
using System.Xml;

namespace ObreVel.ZenlaTor
{
    public class MyClipsManagerRest : ManagerRest
    {
        private const string CLIP_PATH = "/v1/member/<member-id>/clip/<clip-id>";
        private const string CLIPS_PATH = "/v1/member/<member-id>/clips";
        private const string CLIP_METADATA_PATH = "/v1/clip/metadata";
        private const string CLIP_ASSET_PATH = "/v1/clip/asset";
        private const string CLIP_THUMBNAIL_PATH = "/v1/clip/thumbnail";

        /// <summary>
        /// Name of the root element written as the metadata request body.
        /// </summary>
        private const string METADATA_CLIP = "clip";

        #region Get MyClips

        public GetMyClipsResult GetMyClips(string userId, string ticket)
        {
            RestRequest request = GetClipsRequest(userId, ticket);
            RequestResult result = SendRequest(request);
            return CreateGetMyClipsResult(result);
        }

        /// <summary>
        /// The callback is subscribed before SendRequestAsync is called. With a null handler the
        /// request is still sent, but its outcome is not reported to anyone.
        /// </summary>
        public void GetMyClipsAsync(string userId, string ticket, GetMyClipsCompletedHandler handler)
        {
            RestRequest request = GetClipsRequest(userId, ticket);
            if (handler != null)
            {
                request.RequestCompleted += delegate(object sender, SingleEventArgs<RestRequest> arg)
                {
                    // ProcessResponse turns the completed request into a RequestResult, the same
                    // type the synchronous path gets, so CreateGetMyClipsResult serves both paths.
                    handler(sender, CreateGetMyClipsResult(ProcessResponse(arg.Arg)));
                };
            }

            SendRequestAsync(request);
        }

        private RestRequest GetClipsRequest(string userId, string ticket)
        {
            String mediaUrl = FormClipsPath(userId, ticket);
            return new RestRequest(mediaUrl, RestRequestMethod.GET, ticket);
        }

        /// <summary>
        /// Only the &lt;member-id&gt; marker in the path is filled in; for example, userId "42"
        /// gives Url followed by "/v1/member/42/clips".
        /// </summary>
        private string FormClipsPath(string userId, string ticket)
        {
            string mediaUrl = string.Format("{0}{1}", Url, CLIPS_PATH);
            mediaUrl = mediaUrl.Replace("<member-id>", userId);
            return mediaUrl;
        }

        /// <summary>
        /// A non-OK result, or a body that throws while deserializing, leaves the empty MemberClips
        /// created first. If the cast yields null, the result's Data getter still hands back an
        /// empty MemberClips, so callers always read a non-null object.
        /// </summary>
        private GetMyClipsResult CreateGetMyClipsResult(RequestResult result)
        {
            MemberClips myClips = new MemberClips();
            if (result.IsOk)
            {
                try
                {
                    myClips = RestSerializer.Create().Deserialize(typeof(MemberClips), result.Data) as MemberClips;
                }
                catch
                {
                }
            }

            return new GetMyClipsResult(result.ErrorCode, myClips);
        }

        #endregion

        #region Add Clip Metadata

        public AddClipMetadataResult AddClipMetadata(string userId, string ticket, Clip clip)
        {
            RestRequest request = AddClipMetadataRequest(userId, ticket, clip);
            RequestResult result = SendRequest(request);
            return CreateAddClipMetadataResult(clip, result);
        }

        public void AddClipMetadataAsync(string userId, string ticket, Clip clip, AddClipMetadataCompletedHandler handler)
        {
            RestRequest request = AddClipMetadataRequest(userId, ticket, clip);
            if (handler != null)
            {
                request.RequestCompleted += delegate(object sender, SingleEventArgs<RestRequest> arg)
                {
                    handler(sender, CreateAddClipMetadataResult(clip, ProcessResponse(arg.Arg)));
                };
            }

            SendRequestAsync(request);
        }

        /// <summary>
        /// A PUT to the metadata path that carries the caller's ticket as given; the body is filled
        /// in by PutClipMetadataToRequest.
        /// </summary>
        private RestRequest AddClipMetadataRequest(string userId, string ticket, Clip clip)
        {
            string mediaUrl = string.Format("{0}{1}", Url, CLIP_METADATA_PATH);
            string userTicket = Convert.ToBase64String(Encoding.Default.GetBytes(ticket));
            RestRequest request = new RestRequest(mediaUrl, RestRequestMethod.PUT, ticket);
            return PutClipMetadataToRequest(userId, userTicket, clip, request);
        }

        /// <summary>
        /// The clip id is the response body's text. On a non-OK result it stays the empty string
        /// rather than null.
        /// </summary>
        private AddClipMetadataResult CreateAddClipMetadataResult(Clip clip, RequestResult result)
        {
			string clipId = "";
			if (result.IsOk)
			{
				clipId = new System.IO.StreamReader(result.Data).ReadToEnd();
			}

			return new AddClipMetadataResult(result.ErrorCode, clipId);
		}

        /// <summary>
        /// When clip is non-null, the body becomes the outer XML of a single clip element with no
        /// namespace. A null clip leaves the request without a body.
        /// </summary>
        private RestRequest PutClipMetadataToRequest(string userId, string ticket, Clip clip, RestRequest request)
        {
            if (clip != null)
            {
                XmlDocument xmlDoc = new XmlDocument();
                XmlElement clipElement = xmlDoc.CreateElement("", METADATA_CLIP, "");

                request.RequestBody = clipElement.OuterXml;
            }
            return request;
        }

        #endregion

        #region Add Clip Asset

        /// <summary>
        /// The upload is a PUT to the asset path with guid and file added as request parameters.
        /// Only the error code is kept from the reply.
        /// </summary>
        public GetRequestResult AddClipAsset(string ticket, string guid, string file)
        {
            RestRequest request = AddClipAssetRequest(ticket, guid, file);
            RequestResult result = SendRequest(request);

			return new GetRequestResult(result.ErrorCode);
		}

        public void AddClipAssetAsync(string ticket, string guid, string file, RequestCompletedHandler handler)
        {
            RestRequest request = AddClipAssetRequest(ticket, guid, file);
            if (handler != null)
            {
                request.RequestCompleted += delegate(object sender, SingleEventArgs<RestRequest> arg)
                {
                    handler(sender, new GetRequestResult(ProcessResponse(arg.Arg).ErrorCode));
                };
            }

            SendRequestAsync(request);
        }

        private RestRequest AddClipAssetRequest(string ticket, string guid, string file)
        {
            string mediaUrl = string.Format("{0}{1}", Url, CLIP_ASSET_PATH);
            RestRequest request = new RestRequest(mediaUrl, RestRequestMethod.PUT, ticket);
            return PutClipAssetToRequest(guid, file, request);
        }

        private RestRequest PutClipAssetToRequest(string guid, string file, RestRequest request)
        {
            request.Parameters.Add("guid", guid);
            request.Parameters.Add("file", file);
            return request;
        }

        #endregion
    }

}
