/*
 * The REST transport of the service managers (ObreVel.ZenlaTor). A RestRequest sends one HTTP call:
 * the ticket given to the constructor and every entry of Parameters travel in the query string
 * (the ticket as the parameter "ticket"), and RequestBody, when set, is the request body as it is
 * (XML when it starts with '<', form text otherwise). An answer with an error status is kept like
 * any other, so ResponseStatus and GetResponseStream serve 4xx/5xx answers too.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace SelleVan.ServiceConnector.Rest
{
    /// <summary>
    /// The CRUD names and the verb names; each stands for one HTTP verb (see RestRequest.GetVerb).
    /// </summary>
    public enum RestRequestMethod
    {
        Create,
        Read,
        Update,
        Delete,
        Get,
        Post,
        Put,
        GET,
        PUT
    }

    /// <summary>
    /// Name/value pairs sent in the query string; a null value is not sent.
    /// </summary>
    public class RestParameterCollection : NameValueCollection
    {
    }

    public class SingleEventArgs<T> : EventArgs
    {
        private T _arg;

        public SingleEventArgs(T arg)
        {
            _arg = arg;
        }

        public T Arg
        {
            get { return _arg; }
        }
    }

    public class RestRequest
    {
        private string _url;
        private RestRequestMethod _method;
        private RestParameterCollection _parameters = new RestParameterCollection();
        private string _requestBody;
        private IWebProxy _proxy;
        private HttpWebResponse _response;
        private HttpStatusCode _responseStatus;
        private bool _isAsync;

        /// <summary>
        /// Raised on a pool thread when ExecuteAsync has finished, also when no answer came (then
        /// ResponseStatus is 0). The response is closed after the handlers return.
        /// </summary>
        public event EventHandler<SingleEventArgs<RestRequest>> RequestCompleted;

        public RestRequest(string url, RestRequestMethod method)
            : this(url, method, null)
        {
        }

        public RestRequest(string url, RestRequestMethod method, string ticket)
        {
            _url = url;
            _method = method;
            if (ticket != null)
            {
                _parameters.Add("ticket", ticket);
            }
        }

        public RestParameterCollection Parameters
        {
            get { return _parameters; }
        }

        public string RequestBody
        {
            get { return _requestBody; }
            set { _requestBody = value; }
        }

        /// <summary>
        /// Null sends the request directly.
        /// </summary>
        public IWebProxy Proxy
        {
            get { return _proxy; }
            set { _proxy = value; }
        }

        public HttpStatusCode ResponseStatus
        {
            get { return _responseStatus; }
        }

        /// <summary>
        /// Sends the request and waits for the answer. Throws when no answer came at all.
        /// </summary>
        public void Execute()
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(FormUrl());
            request.Method = GetVerb(_method);
            request.Proxy = _proxy;

            byte[] body = Encoding.UTF8.GetBytes(_requestBody ?? "");
            if (_requestBody != null || request.Method == "POST" || request.Method == "PUT")
            {
                request.ContentType = _requestBody != null && _requestBody.StartsWith("<") ? "text/xml; charset=utf-8" : "application/x-www-form-urlencoded";
                request.ContentLength = body.Length;
                using (Stream requestStream = request.GetRequestStream())
                {
                    requestStream.Write(body, 0, body.Length);
                }
            }

            try
            {
                _response = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException ex)
            {
                if (ex.Response == null)
                {
                    throw;
                }
                _response = (HttpWebResponse)ex.Response;
            }
            _responseStatus = _response.StatusCode;
        }

        /// <summary>
        /// Sends the request on a pool thread and raises RequestCompleted when done.
        /// </summary>
        public void ExecuteAsync()
        {
            _isAsync = true;
            ThreadPool.QueueUserWorkItem(delegate(object state)
            {
                try
                {
                    Execute();
                }
                catch (Exception)
                {
                }

                try
                {
                    EventHandler<SingleEventArgs<RestRequest>> handler = RequestCompleted;
                    if (handler != null)
                    {
                        handler(this, new SingleEventArgs<RestRequest>(this));
                    }
                }
                finally
                {
                    CloseResponse();
                }
            });
        }

        public Stream GetResponseStream()
        {
            return _response.GetResponseStream();
        }

        /// <summary>
        /// Releases the answer of Execute. A request started by ExecuteAsync releases its answer
        /// itself, after RequestCompleted, so Close does not cut it off.
        /// </summary>
        public void Close()
        {
            if (!_isAsync)
            {
                CloseResponse();
            }
        }

        private void CloseResponse()
        {
            if (_response != null)
            {
                _response.Close();
                _response = null;
            }
        }

        private string FormUrl()
        {
            StringBuilder query = new StringBuilder();
            foreach (string name in _parameters.AllKeys)
            {
                foreach (string value in _parameters.GetValues(name) ?? new string[0])
                {
                    query.Append(query.Length == 0 ? "" : "&").Append(Uri.EscapeDataString(name)).Append('=').Append(Uri.EscapeDataString(value));
                }
            }

            if (query.Length == 0)
            {
                return _url;
            }
            return _url + (_url.Contains("?") ? "&" : "?") + query.ToString();
        }

        private static string GetVerb(RestRequestMethod method)
        {
            switch (method)
            {
                case RestRequestMethod.Create:
                case RestRequestMethod.Post:
                    return "POST";
                case RestRequestMethod.Update:
                case RestRequestMethod.Put:
                case RestRequestMethod.PUT:
                    return "PUT";
                case RestRequestMethod.Delete:
                    return "DELETE";
                default:
                    return "GET";
            }
        }
    }
}
