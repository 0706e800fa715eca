/*
 * What a service call gives back before it is turned into a typed result: the result code and
 * the answer's body, and the codes themselves. ResultCode shares its values with
 * ServiceErrorCode, the codes the login page shows a text for.
 */
using System;
using System.IO;
using System.Net;

namespace ObreVel.ZenlaTor
{
    /// <summary>
    /// Result codes and plain holders for what the service calls give back. ServiceErrorCode counts
    /// up from Ok = 0 in declaration order, and ResultCode copies some of those values as int
    /// constants so that a numeric code can be compared with the enum. RequestResult pairs a code
    /// with the answer's body stream. LoginCompletedEventArgs turns one of them into a LogInResult
    /// when it is built, and the delegates at the end give the callback shapes for each call's
    /// completion.
    /// </summary>
    public enum ServiceErrorCode
    {
        /// <summary>
        /// The values run from Ok 0 to SoapException 9, so inserting or reordering a member shifts
        /// every later value and the ResultCode constants built from it.
        /// </summary>
        Ok = 0,
        ServiceUnavailable,
        Failed,
        UserExist,
        InvalidEmail,
        InvalidPassword,
        UserNotFound,
        AccountNotConfirmed,
        MobileSavingError,
        SoapException
    }

    public static class ResultCode
    {
        public const int Ok = (int)ServiceErrorCode.Ok;
        public const int ServiceUnavailable = (int)ServiceErrorCode.ServiceUnavailable;
        public const int Failed = (int)ServiceErrorCode.Failed;
        public const int UserNotFound = (int)ServiceErrorCode.UserNotFound;
        /// <summary>
        /// The name differs from its enum member, but the value is the same: AccountNotConfirmed,
        /// 7.
        /// </summary>
        public const int RegistrationNotCompleted = (int)ServiceErrorCode.AccountNotConfirmed;
        public const int SoapException = (int)ServiceErrorCode.SoapException;

        /// <summary>
        /// A request that got no answer (WebException) means the service is unavailable; any
        /// other exception is a failure.
        /// </summary>
        public static int ParseException(Exception exception)
        {
            // A WebException or any subclass of it gives 1; every other exception gives 2, and so
            // does null, since null is no WebException.
            return (exception is WebException) ? ServiceUnavailable : Failed;
        }
    }

    public class RequestResult
    {
        private int _errorCode;
        /// <summary>
        /// The stream is kept as given; nothing here reads, copies or disposes it.
        /// </summary>
        private Stream _data;

        public RequestResult(int errorCode, Stream data)
        {
            _errorCode = errorCode;
            _data = data;
        }

        public int ErrorCode
        {
            get { return _errorCode; }
        }

        public Stream Data
        {
            get { return _data; }
        }

        public bool IsOk
        {
            // Only the code is checked, so a result with code 0 is ok whatever Data holds.
            get { return _errorCode == ResultCode.Ok; }
        }
    }

    public interface IMethodResult
    {
        int ErrorCode { get; set; }
    }

    public interface IReturnSingleMethodResult<T>
    {
        T Data { get; }
    }

    public class LoginCompletedEventArgs : EventArgs
    {
        private LogInResult _result;

        public LoginCompletedEventArgs(RequestResult result)
        {
            // The conversion runs once, here, so Result never changes afterwards, and an exception
            // from FormLoginResult comes out of this constructor.
            _result = AccountManagerRest.FormLoginResult(result);
        }

        public LogInResult Result
        {
            get { return _result; }
        }
    }

    public delegate void LoginCompletedEventHandler(object sender, LoginCompletedEventArgs e);
    public delegate void GetFavoritesGroupsCompletedHandler(object sender, GetFavoriteChannelListsResult result);
    public delegate void GetMemberShortcutFavouritesCompletedHandler(object sender, GetMemberShortcutFavouritesResult result);
    public delegate void GetMemberShortcutLogosCompletedHandler(object sender, GetMemberShortcutLogosResult result);
    public delegate void AddFavoritesGroupCompletedHandler(object sender, AddFavoriteGroupResult result, bool epgFav);
    public delegate void DefaultFavListSelNonEPG_CompletedHandler(object sender, string result);
    public delegate void SetDefaultFavListSelNonEPG_CompletedHandler(object sender, RequestResult result);
    public delegate void RemoveFavoritesGroupCompletedHandler(object sender, RequestResult result);
    public delegate void UpdateFavoritesGroupCompletedHandler(object sender, RequestResult result);
    public delegate void GetMyClipsCompletedHandler(object sender, GetMyClipsResult result);
    public delegate void AddClipMetadataCompletedHandler(object sender, AddClipMetadataResult result);
    public delegate void RequestCompletedHandler(object sender, GetRequestResult result);
}
