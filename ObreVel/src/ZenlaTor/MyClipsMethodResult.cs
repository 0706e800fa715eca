/*
 * Typed result holders returned by the accounting calls. Each pairs an integer ErrorCode with an
 * optional payload exposed as Data through IReturnSingleMethodResult. Most classes keep ErrorCode
 * at 1 until a constructor or setter supplies a value. Most Data getters substitute a fresh empty
 * object for a stored null, so callers can read Data without null checks; because that substitute
 * is created on every read, changes made to it are not kept. LogInResult and AddClipMetadataResult
 * return a stored null as is, and AddFavoriteGroupResult turns a null id into an empty string
 * instead.
 */
using ObreVel.Controls;
using ObreVel.Core;
using System.Collections.Generic;

namespace ObreVel.ZenlaTor
{
    public class GetRequestResult : IMethodResult
    {
		/// <summary>
		/// Starts at 1, so a result built with the parameterless constructor reports 1 rather than
		/// 0 until ErrorCode is set.
		/// </summary>
		private int _ErrorCode = 1;

		public int ErrorCode
		{
			get { return _ErrorCode; }
			set { _ErrorCode = value; }
		}

        public GetRequestResult() { }

        public GetRequestResult(int errorCode)
        {
            _ErrorCode = errorCode;
        }
    }

    /// <summary>
    /// Unlike most result types here, Data has no empty fallback and reads null when no identity
    /// was supplied.
    /// </summary>
    public class LogInResult : IMethodResult, IReturnSingleMethodResult<IdentityPoint>
    {
        private IdentityPoint _Data = null;

        private int _ErrorCode = 1;

        public int ErrorCode
        {
            get { return _ErrorCode; }
            set { _ErrorCode = value; }
        }

        public IdentityPoint Data
        {
            get { return _Data; }
            set { _Data = value; }
        }

        public LogInResult() { }

        public LogInResult(int errorCode, IdentityPoint identity)
        {
            _ErrorCode = errorCode;
            _Data = identity;
        }
    }

    public class GetIxdarelesResult : IMethodResult, IReturnSingleMethodResult<List<IxdarelInfo>>
    {
        private List<IxdarelInfo> _Data = null;

        private int _ErrorCode = 1;

        public int ErrorCode
        {
            get { return _ErrorCode; }
            set { _ErrorCode = value; }
        }

        public List<IxdarelInfo> Data
        {
            // A stored null is replaced on each read by a new empty list that is not stored. Items
            // added to that list are lost; assign a list through the setter first.
            get { return _Data == null ? new List<IxdarelInfo>() : _Data; }
            set { _Data = value; }
        }

        public GetIxdarelesResult() { }

        public GetIxdarelesResult(int errorCode, List<IxdarelInfo> ixdareles)
        {
            _ErrorCode = errorCode;
            _Data = ixdareles;
        }
    }

    public class GetIxdarelResult : IMethodResult, IReturnSingleMethodResult<IxdarelInfo>
    {
        private IxdarelInfo _Data = null;

        private int _ErrorCode = 1;

        public int ErrorCode
        {
            get { return _ErrorCode; }
            set { _ErrorCode = value; }
        }

        public IxdarelInfo Data
        {
            // Same fallback as the list results: while nothing is stored, every read returns a new
            // IxdarelInfo.
            get { return _Data == null ? new IxdarelInfo() : _Data; }
            set { _Data = value; }
        }

        public GetIxdarelResult() { }

        public GetIxdarelResult(int errorCode, IxdarelInfo ixdarelInfo)
        {
            _ErrorCode = errorCode;
            _Data = ixdarelInfo;
        }
    }

    public class GetMemberShortcutLogosResult : IMethodResult, IReturnSingleMethodResult<ShortcutChannels>
    {
        private ShortcutChannels _Data = null;

        private int _ErrorCode = 1;

        public int ErrorCode
        {
            get { return _ErrorCode; }
            set { _ErrorCode = value; }
        }

        public ShortcutChannels Data
        {
            get { return _Data == null ? new ShortcutChannels() : _Data; }
            set { _Data = value; }
        }

        public GetMemberShortcutLogosResult() { }

        public GetMemberShortcutLogosResult(int errorCode, ShortcutChannels favoritesChannelLogos)
        {
            _ErrorCode = errorCode;
            _Data = favoritesChannelLogos;
        }
    }

    public class GetMemberShortcutFavouritesResult : IMethodResult, IReturnSingleMethodResult<MemberShortcutFavourites>
    {
        private MemberShortcutFavourites _Data = null;

        private int _ErrorCode = 1;

        public int ErrorCode
        {
            get { return _ErrorCode; }
            set { _ErrorCode = value; }
        }

        public MemberShortcutFavourites Data
        {
            get { return _Data == null ? new MemberShortcutFavourites() : _Data; }
            set { _Data = value; }
        }

        public GetMemberShortcutFavouritesResult() { }

        public GetMemberShortcutFavouritesResult(int errorCode, MemberShortcutFavourites favoriteChannelLists)
        {
            _ErrorCode = errorCode;
            _Data = favoriteChannelLists;
        }
    }

	public class GetFavoriteChannelListsResult : IMethodResult, IReturnSingleMethodResult<MemberFavouriteChannelLists>
    {
        private MemberFavouriteChannelLists _Data = null;

        private int _ErrorCode = 1;

        public int ErrorCode
        {
            get { return _ErrorCode; }
            set { _ErrorCode = value; }
        }

		public MemberFavouriteChannelLists Data
        {
            get { return _Data == null ? new MemberFavouriteChannelLists() : _Data; }
            set { _Data = value; }
        }

		public GetFavoriteChannelListsResult() { }

		public GetFavoriteChannelListsResult(int errorCode, MemberFavouriteChannelLists favoriteChannelLists)
        {
            _ErrorCode = errorCode;
            _Data = favoriteChannelLists;
        }
    }

	public class GetFavoriteChannelListResult : IMethodResult, IReturnSingleMethodResult<MemberFavouriteChannelList>
    {
		private MemberFavouriteChannelList _Data = null;

        private int _ErrorCode = 1;

        public int ErrorCode
        {
            get { return _ErrorCode; }
            set { _ErrorCode = value; }
        }

		public MemberFavouriteChannelList Data
        {
            get { return _Data == null ? new MemberFavouriteChannelList() : _Data; }
            set { _Data = value; }
        }

		public GetFavoriteChannelListResult() { }

		public GetFavoriteChannelListResult(int errorCode, MemberFavouriteChannelList favoritesList)
        {
            _ErrorCode = errorCode;
            _Data = favoritesList;
        }
    }

	/// <summary>
	/// Result of adding a favorite group
	/// </summary>
	public class AddFavoriteGroupResult : IMethodResult, IReturnSingleMethodResult<string>
	{
		/// <summary>
		/// Error code for the response
		/// </summary>
		public int ErrorCode { get; set; }

		/// <summary>
		/// The id of the added favorite group
		/// </summary>
        public string Data { get; private set; }

		/// <summary>
		/// The id of the added favorite group
		/// </summary>
		public string Id { get { return this.Data; } }

		/// <summary>
		/// The created group.
		/// </summary>
		public FavoriteGroup Group { get; private set; }

		/// <summary>
		/// ErrorCode is an auto-property here, so it has no default of 1 and is set only by this
		/// constructor or the public setter. A null id becomes an empty string, so Data and Id
		/// never read null after construction.
		/// </summary>
		public AddFavoriteGroupResult(int errorCode, string id, FavoriteGroup group)
		{
			this.ErrorCode = errorCode;
			this.Data = id ?? "";
			this.Group = group;
		}
	}

    public class GetMyClipsResult : IMethodResult, IReturnSingleMethodResult<MemberClips>
    {
        private MemberClips _Data = null;

        private int _ErrorCode = 1;

        public int ErrorCode
        {
            get { return _ErrorCode; }
            set { _ErrorCode = value; }
        }

        public MemberClips Data
        {
            // Falls back to a new empty MemberClips on each read. This covers the case where
            // MyClipsManagerRest's deserialize-and-cast yields null.
            get { return _Data == null ? new MemberClips() : _Data; }
            set { _Data = value; }
        }

        public GetMyClipsResult() { }

        public GetMyClipsResult(int errorCode, MemberClips myClips)
        {
            _ErrorCode = errorCode;
            _Data = myClips;
        }
    }

    /// <summary>
    /// Carries the new clip id as text. MyClipsManagerRest always passes a string, empty on
    /// failure, so Data reads null only after the parameterless constructor.
    /// </summary>
    public class AddClipMetadataResult : IMethodResult, IReturnSingleMethodResult<string>
    {
        private string _Data = null;

        private int _ErrorCode = 1;

        public int ErrorCode
        {
            get { return _ErrorCode; }
            set { _ErrorCode = value; }
        }

        public string Data
        {
            get { return _Data; }
            set { _Data = value; }
        }

        public AddClipMetadataResult() { }

        public AddClipMetadataResult(int errorCode, string clipId)
        {
            _ErrorCode = errorCode;
            _Data = clipId;
        }
    }
}
