/*
 * Exposes a SlingCore to COM clients through ISlingCore, marked safe for scripting through
 * IObjectSafety. The SlingCore is created lazily on first use, from whatever INI path has been set
 * by then. Each member then logs a trace line and forwards to that instance. Events from the core
 * are relayed through one handler into the COM-visible SlingSDKEvent. The file also declares
 * IObjectWithSite, a small HResult enum and a helper that stores a site and answers GetSite
 * queries.
 */
using System;
using System.Timers;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

using log4net;
using log4net.Appender;
using log4net.Layout;

using SlingSDK;
using SlingSDK.COM;
using SlingSDK.Core;
using SlingSDK.Evolution;
using SlingSDK.Requests;

using Trace = NativeLayer.Trace;

namespace SlingSDKProxy
{
    /// <summary>
    /// No class interface is generated, so COM clients see only ISlingCore by default.
    /// ComSourceInterfaces lets them sink ISlingCoreEvents, whose SlingSDKEvent method matches this
    /// class's event by name.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
	[ComVisible(true)]
	[Guid("AFA3398E-3E98-4029-B174-7772DF531BAF")]
	[ComSourceInterfaces(typeof(ISlingCoreEvents))]
    [ComDefaultInterface(typeof(ISlingCore))]

    public class SlingCoreProxy : ISlingCore, IObjectSafety, IDisposable
	{
        #region Constructor / Destructor

        /// <summary>
        /// Only traces; no SlingCore exists until a member needs one.
        /// </summary>
        public SlingCoreProxy()
        {
            Trace.WriteInformation(0, "SlingCoreProxy");
        }

        #endregion
        
        #region ISlingCore Members

        /// <summary>
        /// Explicit implementations are reachable only through an ISlingCore reference.
        /// </summary>
        SlingSDK.Core.Firmware ISlingCore.LoadFirmware(string filename)
        {
            Trace.WriteInformation(0, "LoadFirmware");
            return SlingCoreInstance.LoadFirmware(filename);
        }


        bool ISlingCore.DisableScreenSaver()
        {
            Trace.WriteInformation(0, "DisableScreenSaver");
            return SlingCoreInstance.DisableScreenSaver();
        }

        bool ISlingCore.RestoreScreenSaver()
        {
            Trace.WriteInformation(0, "RestoreScreenSaver");
            return SlingCoreInstance.RestoreScreenSaver();
        }

        /// <summary>
        /// Goes through SlingCoreInstance, so a SlingCore is created first if none exists yet.
        /// </summary>
        public void Dispose()
        {
            SlingCoreInstance.Dispose();
        }

        #endregion

        #region Private Members

        /// <summary>
        /// Static, so it is shared by every instance, and each SBILIniFilePath assignment replaces
        /// it.
        /// </summary>
        private static ILog log = null;

        private SlingSDKEventHandler m_slingSDKEventHandler = null;
        private SlingCore m_slingCore = null;
        private string m_sbilIniFilePath = null;
        #endregion

        #region COM interface methods
        
        /// <summary>
        /// Called during COM registration with the class's registry key name.
        /// </summary>
        [ComRegisterFunction]
		public static void RegisterClass(string key)
		{
            ComUtils.RegisterSafety(key);
		}

		[ComUnregisterFunction]
		public static void UnregisterClass(string key)
		{
            ComUtils.UnregisterSafety(key);
		}

        /// <summary>
        /// Ignores riid, giving the same answer for every interface.
        /// </summary>
        int IObjectSafety.GetInterfaceSafetyOptions(ref System.Guid riid, out int   supportedOptions, out int   enabledOptions)
        {
            return IObjectSafetyImpl.GetInterfaceSafetyOptions(out supportedOptions, out   enabledOptions);
        }
               
        int IObjectSafety.SetInterfaceSafetyOptions(ref System.Guid riid, int optionSetMask, int enabledOptions)
        {
            // Ignores all three arguments.
            return IObjectSafetyImpl.SetInterfaceSafetyOptions();
        }

        #endregion

        #region ISlingCore Properties

        /// <summary>
        /// Set this before any forwarding member, because the SlingCore reads the path once, when
        /// it is created.
        /// </summary>
        public string SBILIniFilePath
        {
            get
            {
                Trace.WriteInformation(0, "SBILIniFilePath.get");
                return m_sbilIniFilePath;
            }
            set
            {
                Trace.WriteInformation(0, "SBILIniFilePath.set");
                m_sbilIniFilePath = value;

                if (m_sbilIniFilePath != null)
                {
                    // Passes the directory part, including its trailing backslash. For example,
                    // "C:\app\sbil.ini" gives "C:\app\". With no backslash, LastIndexOf returns
                    // -1, so the substring is empty.
                    log = SMLog.InitLogger(MethodBase.GetCurrentMethod().
                        DeclaringType, m_sbilIniFilePath.Substring(0, m_sbilIniFilePath.LastIndexOf('\\') + 1));
                }
                else
                {
                    log = SMLog.GetLogger(MethodBase.GetCurrentMethod().
                        DeclaringType);
                }
            }
        }

        public IxdarelCollection Ixdareles
        {
            get
            {
                Trace.WriteInformation(0, "Ixdareles.get");
                return SlingCoreInstance.Ixdareles;
            }
        }


        public RCDownloaderSDK RCDownloader
        {
            get
            {
                Trace.WriteInformation(0, "RCDownloader.get");
                return SlingCoreInstance.RCDownloader;
            }
        }

        public SlingCore.ServicesProxySettings serviceProxySettings
        {
            get
            {
                Trace.WriteInformation(0, "serviceProxySettings.get");
                return SlingCoreInstance.serviceProxySettings;
            }
        }

        public string SrsAddress
        {
            get
            {
                Trace.WriteInformation(0, "SrsAddress.get");
                return SlingCoreInstance.SrsAddress;
            }
            set
            {
                Trace.WriteInformation(0, "SrsAddress.set");
                SlingCoreInstance.SrsAddress = value;
            }
        }

        public int SrsPort
        {
            get
            {
                Trace.WriteInformation(0, "SrsPort.get");
                return SlingCoreInstance.SrsPort;
            }
            set
            {
                Trace.WriteInformation(0, "SrsPort.set");
                SlingCoreInstance.SrsPort = value;
            }
        }

        public string RelayServerUrl
        {
            set
            {
                Trace.WriteInformation(0, "RelayServerUrl.set");
                SlingCoreInstance.RelayServerUrl = value;
            }
        }

        #endregion

        #region COM event declaration

        public delegate void SlingSDKEventHandler(object sender, BaseEventArgs eventData);

        /// <summary>
        /// Synchronized accessors lock the instance, so concurrent add and remove calls cannot lose
        /// a handler.
        /// </summary>
        public event SlingSDKEventHandler SlingSDKEvent
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                this.m_slingSDKEventHandler += value;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                this.m_slingSDKEventHandler -= value;
            }
        }

         #endregion

        #region Private methods

        /// <summary>
        /// Creates the core once, with the current path, and subscribes to it. Later path changes
        /// do not reach it.
        /// </summary>
        private SlingCore SlingCoreInstance
        {
            get
            {
                if (m_slingCore == null)
                {
                    Trace.WriteInformation(0, "SlingCore Cteation");
                     m_slingCore = new SlingCore(m_sbilIniFilePath);
                     m_slingCore.SlingSDKEvent += new SlingCore.SlingSDKEventHandler(OnSlingCoreEvent);
                }
                return m_slingCore;
            }
        }

         /// <summary>
         /// Passes the original sender through unchanged.
         /// </summary>
         private void OnSlingCoreEvent(object sender, BaseEventArgs eventArgs)
         {
             // Deliver the event to the subscribers, if there are any
             if (this.m_slingSDKEventHandler != null)
             {
                 this.m_slingSDKEventHandler(sender, eventArgs);
             }
         }

        #endregion

    }
        #region COM Interfaces

        [System.Runtime.InteropServices.ComImport]
    [System.Runtime.InteropServices.Guid("FC4801A3-2BA9-11CF-A229-00AA003D7352")]
    [System.Runtime.InteropServices.InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
    public interface IObjectWithSite
    {
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int SetSite(
            [MarshalAs(UnmanagedType.IUnknown)] 
                                     object site);
		
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int GetSite(
                ref Guid riid, 
                out IntPtr siteIUnknown);

    }

    /// <summary>
    /// Standard COM HRESULT values; uint is used because the failure codes have the high bit set.
    /// </summary>
    internal enum HResult : uint
	{
		sOk     = 0x00000000,
		
		eAbort      = 0x80004004,
		eFail       = 0x80004005,
		eNoInterface    = 0x80004002,
        eNoPointer      = 0x80004003,
    }

        #endregion


    #region included MSDN implementation to workaround the IObjectSafety issue.
    // Implementation of the IObjectWithSite interface to save the site.
    internal class IObjectWithSiteImpl {
       private Object m_site = null;

       /// <summary>
       /// Returns 0, which is sOk.
       /// </summary>
       internal int SetSite(Object site) {
          m_site = site;
          return 0;
       }

       /// <summary>
       /// GetIUnknownForObject adds a reference, so punk is released after the query. The queried
       /// pointer keeps its own reference, and retCode passes on the QueryInterface result.
       /// </summary>
       internal int GetSite(ref Guid riid, out IntPtr siteIUnknown) {
          IntPtr punk     = Marshal.GetIUnknownForObject(m_site);
          IntPtr ppvSite  = IntPtr.Zero;
          int retCode     = Marshal.QueryInterface (punk, ref riid, out ppvSite);
          Marshal.Release (punk);
          siteIUnknown    = ppvSite;    // the queried interface; its reference is the caller's to release
          return retCode;
       }
    }
       #endregion
}
