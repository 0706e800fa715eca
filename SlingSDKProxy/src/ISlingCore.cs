/*
 * Declares the dual COM interface for the core SDK object, which derives from IObjectSafety so
 * script hosts can query its safety options through it. It also declares a dispatch-only event
 * interface with one method, through which every core event arrives as a BaseEventArgs.
 */
using System;
using System.Runtime.InteropServices;
using SlingSDK;
using SlingSDK.COM;
using SlingSDK.Core;
using SlingSDK.Requests;
using log4net;

namespace SlingSDKProxy
{
	#region ISlingCore
	/// <summary>
	/// Summary description for ISlingCore.
	/// </summary>
	[ComVisible(true)]
	
	[Guid("483567D2-AB8B-4274-8E54-7890A89283EC")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface ISlingCore : IObjectSafety
	{
		#region ISlingCore Methods
        SlingSDK.Core.Firmware LoadFirmware(string filename);
        bool DisableScreenSaver();
        bool RestoreScreenSaver();
        void Dispose();
		#endregion
        #region ISlingCore Properties
        string SBILIniFilePath { get; set; }
        IxdarelCollection Ixdareles { get; }
        RCDownloaderSDK RCDownloader { get; }
        SlingCore.ServicesProxySettings serviceProxySettings { get; }
        string SrsAddress { get; set; }
        int SrsPort { get; set; }
        /// <summary>
        /// Write-only, so COM clients can set this value but never read it back.
        /// </summary>
        string RelayServerUrl { set; }

        #endregion
	}

	#endregion

    #region ISlingCoreEvents
    [Guid("C55C6DD5-B1F0-4a90-ADAE-D0E1CEAED916")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [ComVisible(true)]
    public interface ISlingCoreEvents
    {
        /// <summary>
        /// Dispatch ID 1 is how sinks match this method to the implementing class's event of the
        /// same name.
        /// </summary>
        [DispId(1)]
        void SlingSDKEvent(
        [MarshalAs(UnmanagedType.IDispatch)]
        object sender, BaseEventArgs eventArgs);
    }
    #endregion ISlingCoreEvents
}
