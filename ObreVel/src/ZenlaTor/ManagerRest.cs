using System;
using System.Windows;
using SelleVan.ServiceConnector.Rest;
using ObreVel.Utilities;
using System.IO;
using System.Net;

namespace ObreVel.ZenlaTor
{
    /// <summary>
    /// The base class for manager classes for RESTful Web services.
    /// </summary>
    public class ManagerRest : DependencyObject
    {
        #region Private fields
        private string _url;
        #endregion

        #region Public properties
        /// <summary>
        /// Gets or sets the login URL.
        /// </summary>
        /// <value>The login URL.</value>
        public string Url
        {
            get
            {
                return _url;
            }
            set
            {
                _url = value;
            }
        }
        #endregion

        #region Protected methods
        /// <summary>
        /// Executes the specified request and retrieves the response as a stream object.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <returns>Code of operation result.</returns>
        protected RequestResult SendRequest(RestRequest request)
        {
            Stream responseStream = new MemoryStream();
            int resultCode;

            try
            {
                AppendProxyInfoToRequest(request);

                request.Execute();

                resultCode = ProcessResponseErrorCode(request, responseStream);
            }
            catch (Exception exception)
            {
                resultCode = ResultCode.ParseException(exception);
            }

            finally
            {
                request.Close();
            }

            return new RequestResult(resultCode, responseStream);
        }

        protected RequestResult ProcessResponse(RestRequest restRequest)
        {
            Stream responseStream = new MemoryStream();
            int resultCode = ProcessResponseErrorCode(restRequest, responseStream);
            return new RequestResult(resultCode, responseStream);
        }

        /// <summary>
        /// Execute the specified request and retrieves the response as a stream object asynchronously.
        /// </summary>
        /// <param name="request">The request.</param>
        protected void SendRequestAsync(RestRequest request)
        {
            try
            {
                AppendProxyInfoToRequest(request);

                request.ExecuteAsync();
            }
            finally
            {
                request.Close();
            }
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Appends proxy options to the request.
        /// </summary>
        /// <param name="webRequest">The web request.</param>
        private void AppendProxyInfoToRequest(RestRequest webRequest)
        {
            if (!SelleVanSettings.Default.IsServicesDirectConnection)
            {
                WebProxy wproxy = new WebProxy();
                wproxy.Address = new Uri(String.Format("HTTP://{0}:{1}", SelleVanSettings.Default.ServicesProxyAddress, SelleVanSettings.Default.ServicesProxyPort));
                wproxy.Credentials = new NetworkCredential(SelleVanSettings.Default.ServicesProxyUsername, EncDec.Decrypt(SelleVanSettings.Default.ServicesProxyPassword, "ENCRYPTION_KEY_PLACEHOLDER"));
                webRequest.Proxy = wproxy;
            }
            else
            {
                webRequest.Proxy = null;
            }
        }

        /// <summary>
        /// Processes error code of the response.
        /// </summary>
        /// <param name="request">Server request.</param>
        /// <param name="responseStream">Output stream.</param>
        /// <returns>Code of error.</returns>
        private static int ProcessResponseErrorCode(RestRequest request, Stream responseStream)
        {
            int resultCode;

            switch (request.ResponseStatus)
            {
                case HttpStatusCode.OK:
                case HttpStatusCode.NonAuthoritativeInformation:
                    PackageUtils.CopyStream(responseStream, request.GetResponseStream());
                    resultCode = (request.ResponseStatus == HttpStatusCode.OK) ? ResultCode.Ok : ResultCode.RegistrationNotCompleted;
                    break;
                case HttpStatusCode.Unauthorized:
                    resultCode = ResultCode.UserNotFound;
                    break;
                case HttpStatusCode.InternalServerError:
                    resultCode = ResultCode.SoapException;
                    break;
                case HttpStatusCode.NoContent:
                case HttpStatusCode.NotFound:
                    resultCode = ResultCode.Ok;
                    break;
                case HttpStatusCode.Created:
                    resultCode = ResultCode.Ok;
                    break;
                default:
                    resultCode = ResultCode.Failed;
                    break;
            }

            return resultCode;
        }
        #endregion
    }
}
