/*
 * Declares the COM contract for an HTTP request object modelled on XMLHttpRequest, plus its event
 * interface. Callers Open a request, set headers, Send content, then read status, headers and the
 * body as text or bytes. ReadyStateChanged reports each state change, and Completed reports the
 * final result.
 */
using System;
using System.Runtime.InteropServices;
using SlingSDK.COM;
using SlingSDK.Requests.Utility;

namespace SlingSDKProxy
{
	#region COM Interface IXmlHttpRequest

    [Guid("2E30FE9E-465B-4549-9896-64A5F59BA319")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [ComVisible(true)]
	public interface IXmlHttpRequest
	{
		void Abort();
		string GetAllResponseHeaders();
		string GetResponseHeader(string headerName);
		/// <summary>
		/// Failures come back as a bool rather than as an HRESULT error.
		/// </summary>
		bool Open(string method, string uri, string userName, string password);
		int Timeout { get; set; }
        XmlHttpRequest.State ReadyState { get; }
		/// <summary>
		/// The raw response bytes, for bodies that are not text.
		/// </summary>
		byte[] ResponseBody { get; }
		string ResponseText { get; }
		bool Send(string content);
		bool SetRequestHeader(string headerName, string headerValue);
		int Status { get; }
		string StatusText { get; }
		/// <summary>
		/// The proxy methods report success as a bool, and ClearProxyParameters undoes what either
		/// setter configured.
		/// </summary>
		bool SetProxyParameters(string host, string userName, string password);
		bool SetProxyDefaultParameters(string host);
		bool ClearProxyParameters();
    }

    #endregion // COM Interface IXmlHttpRequest

    #region COM Interface IXmlHttpRequestEvents

    [Guid("B9B3649B-D3CC-42cb-97E0-41D91F91779B")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	[ComVisible(true)]
	public interface IXmlHttpRequestEvents
	{
		[DispId(1)]
        void ReadyStateChanged(
            [MarshalAs(UnmanagedType.IDispatch)]
            XmlHttpRequest sender,
            XmlHttpRequest.State state);

        [DispId(2)]
		void Completed(
            [MarshalAs(UnmanagedType.IDispatch)]
            XmlHttpRequest sender, XmlHttpRequest.CompletionResult result);
	}
    

    #endregion // COM Interface IXmlHttpRequestEvents

}
