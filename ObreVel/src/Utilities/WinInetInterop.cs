/*
 * Reads, writes back and replaces the current user's WinInet proxy settings through
 * InternetQueryOption and InternetSetOption. Managed option structs are copied into unmanaged
 * memory, and a list header that points at that memory is passed to WinInet. QueryProxySettings
 * saves a snapshot in m_InternetOptionList, and RestoreProxySettings sends that same snapshot
 * back, so the query must run before the restore. SetupSettings does not use that state: it builds
 * its own option list from SelleVanSettings, choosing either a direct connection or an HTTP proxy,
 * and then asks WinInet to reread its settings.
 */
using System;
using System.Runtime.InteropServices;

namespace ObreVel.Utilities
{
    /// <summary>
    /// One instance holds the saved snapshot, so the QueryProxySettings and RestoreProxySettings
    /// calls that belong together must use the same instance.
    /// </summary>
    public class WinInetInterop
    {
        #region Enumerations
        /// <summary>
        /// this enumeration includes the constants used in the InternetOptionList structure
        /// </summary>
        public enum InternetOption : uint
        {
            /// <summary>
            /// Enables applications to set and query Wininet.dll option settings
            /// </summary>
            INTERNET_OPTION_PER_CONNECTION_OPTION = 75,
            /// <summary>
            /// Causes the proxy data to be reread from the registry for a handle. 
            /// Only valid on HINTERNET handles returned from InternetConnect 
            /// (handles can be any type except HINTERNET_SOMETHING)
            /// </summary>
            INTERNET_OPTION_REFRESH = 37,
        }

        /// <summary>
        /// use this enumeration to set flags that we want to set or query in the
        /// InternetDotePerConnOptionList structure
        /// </summary>
        [Flags]
        public enum PerConnFlags
        {
            /// <summary>
            /// you need to add the defaul PROXY Flags
            /// </summary>
            PROXY_TYPE_DIRECT = 0x00000001,
            /// <summary>
            /// you dont need to worry about the Addr and port
            /// if you used this flag alone
            /// </summary>
            PROXY_TYPE_PROXY = 0x00000002,
            /// <summary>
            /// AutoConfigure a la MSIE 5/6
            /// </summary>
            PROXY_TYPE_AUTO_PROXY_URL = 0x00000004,
            /// <summary>
            /// AutoDetect a la MSIE 5/6
            /// </summary>
            PROXY_TYPE_AUTO_DETECT = 0x00000008
        }


        /// <summary>
        /// Members without an explicit value count up from 1, so FLAGS is 1, PROXY_SERVER 2,
        /// PROXY_BYPASS 3, AUTOCONFIG_URL 4 and AUTODISCOVERY_FLAGS 5, up to LAST_DETECT_URL at 9.
        /// These integers are cast straight into dwOption, so reordering or inserting members would
        /// send different option IDs to WinInet.
        /// </summary>
        public enum PerConnOption
        {
            INTERNET_PER_CONN_FLAGS = 1,
            INTERNET_PER_CONN_PROXY_SERVER,
            INTERNET_PER_CONN_PROXY_BYPASS,
            INTERNET_PER_CONN_AUTOCONFIG_URL,
            INTERNET_PER_CONN_AUTODISCOVERY_FLAGS,
            INTERNET_PER_CONN_AUTOCONFIG_SECONDARY_URL,
            INTERNET_PER_CONN_AUTOCONFIG_RELOAD_DELAY_MINS,
            INTERNET_PER_CONN_AUTOCONFIG_LAST_DETECT_TIME,
            INTERNET_PER_CONN_AUTOCONFIG_LAST_DETECT_URL,
            INTERNET_OPTION_PER_CONNECTION_OPTION = 75
        }

        #endregion Enumerations

        #region Structures

        /// <summary>
        /// Mirrors the native per-connection option: an option ID followed by its value. Sequential
        /// layout keeps dwOption ahead of Value in unmanaged memory.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct INTERNET_PER_CONN_OPTION
        {
            public int dwOption;
            public Union Value;

            /// <summary>
            /// Every field sits at offset 0, so the union is as large as its largest member and
            /// only one field is meaningful at a time. Which one depends on dwOption: the flag
            /// options use m_Int, and the server, bypass and URL options use m_StringPtr.
            /// </summary>
            [StructLayout(LayoutKind.Explicit)]
            public struct Union
            {
                [FieldOffset(0)]
                public int m_Int;

                [FieldOffset(0)]
                public IntPtr m_StringPtr;

                [FieldOffset(0)]
                public System.Runtime.InteropServices.ComTypes.FILETIME m_FileTime;
            }

        };

        /// <summary>
        /// dwSize must hold the marshalled size of this header, and options must point to
        /// dwOptionCount consecutive option structs in unmanaged memory. A zero szConnection
        /// selects the LAN connection rather than a named dial-up entry.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct INTERNET_PER_CONN_OPTION_LIST
        {
            public int dwSize;
            public IntPtr szConnection;
            public int dwOptionCount;
            public int dwOptionError;
            public IntPtr options;
        };

        #endregion Structures

        /// <summary>
        /// Filled by QueryProxySettings and sent back unchanged by RestoreProxySettings; its
        /// options pointer refers to the unmanaged block allocated during the query.
        /// </summary>
        private INTERNET_PER_CONN_OPTION_LIST m_InternetOptionList;
        /// <summary>
        /// Only the dwOption IDs from this array are used: they are copied into unmanaged memory,
        /// and WinInet writes the queried values into that copy, not back into this array.
        /// </summary>
        private INTERNET_PER_CONN_OPTION[] m_InternetOptions;
        /// <summary>
        /// Must match the number of entries QueryProxySettings fills and the dwOptionCount it
        /// reports.
        /// </summary>
        private const int INTERNETOPTIONS_COUNT = 5;

        /// <summary>
        /// Clears the value slot of each of the five entries; their option IDs are assigned later
        /// by QueryProxySettings.
        /// </summary>
        public WinInetInterop()
        {
            m_InternetOptions = new INTERNET_PER_CONN_OPTION[INTERNETOPTIONS_COUNT];

            m_InternetOptions[0].Value.m_Int = 0;
            m_InternetOptions[1].Value.m_Int = 0;
            m_InternetOptions[2].Value.m_Int = 0;
            m_InternetOptions[3].Value.m_Int = 0;
            m_InternetOptions[4].Value.m_Int = 0;
        }

        #region IE proxy settings
        public void FreeProxyData()
        {
            for (int Cnt = 0; Cnt < INTERNETOPTIONS_COUNT; Cnt++)
            {
                switch ((PerConnOption)m_InternetOptions[Cnt].dwOption)
                {
                    case PerConnOption.INTERNET_PER_CONN_PROXY_SERVER:
                        break;
                    case PerConnOption.INTERNET_PER_CONN_PROXY_BYPASS:
                        break;
                    case PerConnOption.INTERNET_PER_CONN_AUTOCONFIG_URL:
                        break;
                }
            }
        }

        /// <summary>
        /// Query Internet proxy Settings. 
        /// Internet Explorer settings are located in the registry at:
        /// HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Internet Settings
        /// </summary>
        /// <returns></returns>
        /// 
        [DllImport("wininet.dll", EntryPoint = "InternetQueryOption")]
        public static extern bool InternetQueryOption(IntPtr hInternet, int dwOption, ref INTERNET_PER_CONN_OPTION_LIST optionsList, ref int bufferLength);

        /// <summary>
        /// Unlike the query, the buffer length is passed by value because WinInet only reads it
        /// here.
        /// </summary>
        [DllImport("wininet.dll", EntryPoint = "InternetSetOption")]
        public static extern bool InternetSetOption(IntPtr hInternet, int dwOption, ref INTERNET_PER_CONN_OPTION_LIST optionsList, int bufferLength);

        /// <summary>
        /// Asks for five options (autoconfig URL, autodiscovery flags, connection flags, bypass
        /// list and proxy server), copies their IDs into a fresh unmanaged block, points the stored
        /// list header at that block, and queries the global settings. Returns false when WinInet
        /// reports failure; on success the values are in the unmanaged block, ready for
        /// RestoreProxySettings.
        /// </summary>
        public bool QueryProxySettings()
        {
            //
            // initializing vars..
            //
            int BufferSize = Marshal.SizeOf(typeof(INTERNET_PER_CONN_OPTION_LIST));

            m_InternetOptions[0].dwOption = (int)PerConnOption.INTERNET_PER_CONN_AUTOCONFIG_URL;
            m_InternetOptions[1].dwOption = (int)PerConnOption.INTERNET_PER_CONN_AUTODISCOVERY_FLAGS;
            m_InternetOptions[2].dwOption = (int)PerConnOption.INTERNET_PER_CONN_FLAGS;
            m_InternetOptions[3].dwOption = (int)PerConnOption.INTERNET_PER_CONN_PROXY_BYPASS;
            m_InternetOptions[4].dwOption = (int)PerConnOption.INTERNET_PER_CONN_PROXY_SERVER;

            // WinInet checks dwSize against the header layout it expects, so this must be the
            // marshalled size of the list struct.
            m_InternetOptionList.dwSize = Marshal.SizeOf(typeof(INTERNET_PER_CONN_OPTION_LIST));
            m_InternetOptionList.szConnection = IntPtr.Zero;
            m_InternetOptionList.dwOptionCount = INTERNETOPTIONS_COUNT;
            m_InternetOptionList.dwOptionError = 0;

            int optSize = Marshal.SizeOf(typeof(INTERNET_PER_CONN_OPTION));
            // One contiguous block holds every entry; for example, if optSize is 12 the five
            // entries take 60 bytes.
            IntPtr optionsPtr = Marshal.AllocCoTaskMem(optSize * m_InternetOptions.Length);

            for (int i = 0; i < m_InternetOptions.Length; i++)
            {
                // Entry i starts i * optSize bytes past the base, so with optSize 12 entry 2
                // begins at base + 24.
                IntPtr opt = new IntPtr(optionsPtr.ToInt64() + (i * optSize));
                // The target memory is newly allocated and holds nothing to release, hence false
                // for fDeleteOld.
                Marshal.StructureToPtr(m_InternetOptions[i], opt, false);
            }

            m_InternetOptionList.options = optionsPtr;

            // A zero handle makes the call act on the process-wide default settings rather than on
            // one session handle.
            IntPtr hConnection = IntPtr.Zero; 

            // On failure the method returns false; m_InternetOptionList still points at the new
            // block, so a later restore would send the unqueried IDs.
            if (!InternetQueryOption(hConnection, (int)InternetOption.INTERNET_OPTION_PER_CONNECTION_OPTION, ref m_InternetOptionList, ref BufferSize))
                return false;

            return true;
        }

        /// <summary>
        /// Writes back whatever the last QueryProxySettings captured. Without a prior query the
        /// header has size 0 and a null options pointer.
        /// </summary>
        public bool RestoreProxySettings()
        {
            //
            // initializing vars..
            //
            IntPtr hConnection = IntPtr.Zero; ;
            int BufferSize = Marshal.SizeOf(typeof(INTERNET_PER_CONN_OPTION_LIST));

            //
            // set current user's LAN settings
            //  
            if (!InternetSetOption(hConnection, (int)InternetOption.INTERNET_OPTION_PER_CONNECTION_OPTION, ref m_InternetOptionList, BufferSize))
                return false;

            return true;
        }


        /// <summary>
        /// SetLANSettings
        /// sets the LAN settings on current connection
        /// </summary>
        public void SetupSettings()
        {
            // The saved setting chooses between two lists: two options for a direct connection, or
            // three for a proxy with a bypass list.
            if (SelleVanSettings.Default.IsServicesDirectConnection)
            {
                INTERNET_PER_CONN_OPTION_LIST list = new INTERNET_PER_CONN_OPTION_LIST();

                // The direct case sends only the server and flags options; the bypass list is not
                // touched.
                INTERNET_PER_CONN_OPTION[] Options = new INTERNET_PER_CONN_OPTION[2];
                int nSize = Marshal.SizeOf(typeof(INTERNET_PER_CONN_OPTION_LIST));

                Options[0].dwOption = (int)PerConnOption.INTERNET_PER_CONN_PROXY_SERVER;
                // A null string pointer clears the stored proxy server.
                Options[0].Value.m_StringPtr = IntPtr.Zero;
                Options[1].dwOption = (int)PerConnOption.INTERNET_PER_CONN_FLAGS;
                // Flag value 1 alone means connect without a proxy.
                Options[1].Value.m_Int = (int)PerConnFlags.PROXY_TYPE_DIRECT;

                list.dwSize = nSize;
                list.szConnection = IntPtr.Zero;
                list.dwOptionCount = Options.Length;
                list.dwOptionError = 0;

                int optSize = Marshal.SizeOf(typeof(INTERNET_PER_CONN_OPTION));
                IntPtr optionsPtr = Marshal.AllocCoTaskMem(optSize * Options.Length);

                for (int i = 0; i < Options.Length; i++)
                {
                    IntPtr opt = new IntPtr(optionsPtr.ToInt64() + (i * optSize));
                    Marshal.StructureToPtr(Options[i], opt, false);
                }

                list.options = optionsPtr;

                // The refresh is requested only when the new settings were accepted, so a failed
                // set leaves WinInet as it was.
                if (InternetSetOption(IntPtr.Zero, (int)InternetOption.INTERNET_OPTION_PER_CONNECTION_OPTION, ref list, nSize))
                {
                    INTERNET_PER_CONN_OPTION_LIST refreshList = new INTERNET_PER_CONN_OPTION_LIST();
                    refreshList.dwSize = 0;
                    refreshList.szConnection = IntPtr.Zero;
                    refreshList.dwOptionCount = 0;
                    refreshList.dwOptionError = 0;
                    // INTERNET_OPTION_REFRESH takes no data, hence the empty list and zero length;
                    // it makes WinInet reread the proxy settings so the change takes effect.
                    InternetSetOption(IntPtr.Zero, (int)InternetOption.INTERNET_OPTION_REFRESH, ref refreshList, 0);
                }
            }
            else
            {
                string proxy = string.Format(@"HTTP://{0}:{1}", SelleVanSettings.Default.ServicesProxyAddress, SelleVanSettings.Default.ServicesProxyPort);

                INTERNET_PER_CONN_OPTION_LIST list = new INTERNET_PER_CONN_OPTION_LIST();
                INTERNET_PER_CONN_OPTION[] Options = new INTERNET_PER_CONN_OPTION[3];
                int nSize = Marshal.SizeOf(typeof(INTERNET_PER_CONN_OPTION_LIST));

                Options[0].dwOption = (int)PerConnOption.INTERNET_PER_CONN_PROXY_SERVER;
                // StringToHGlobalAnsi places an unmanaged ANSI copy of the proxy string in memory,
                // and the union carries its pointer to WinInet.
                Options[0].Value.m_StringPtr = Marshal.StringToHGlobalAnsi(proxy);
                Options[1].dwOption = (int)PerConnOption.INTERNET_PER_CONN_FLAGS;
                // 2 | 1 = 3: use the proxy, with direct connections allowed for hosts on the
                // bypass list.
                Options[1].Value.m_Int = (int)PerConnFlags.PROXY_TYPE_PROXY | (int)PerConnFlags.PROXY_TYPE_DIRECT;
                Options[2].dwOption = (int)PerConnOption.INTERNET_PER_CONN_PROXY_BYPASS;
                // The "<local>" bypass entry sends local intranet hosts directly instead of
                // through the proxy.
                Options[2].Value.m_StringPtr = Marshal.StringToHGlobalAnsi(("<local>"));

                int optSize = Marshal.SizeOf(typeof(INTERNET_PER_CONN_OPTION));
                IntPtr optionsPtr = Marshal.AllocCoTaskMem(optSize * Options.Length);

                for (int i = 0; i < Options.Length; i++)
                {
                    IntPtr opt = new IntPtr(optionsPtr.ToInt64() + (i * optSize));
                    Marshal.StructureToPtr(Options[i], opt, false);
                }

                list.dwSize = nSize;
                list.szConnection = IntPtr.Zero;
                // Hard-coded to match the three entries built above; it must change together with
                // the Options array.
                list.dwOptionCount = 3;
                list.dwOptionError = 0;
                list.options = optionsPtr;

                // As in the direct case, the settings are refreshed only after a successful set.
                if (InternetSetOption(IntPtr.Zero, (int)InternetOption.INTERNET_OPTION_PER_CONNECTION_OPTION, ref list, nSize))
                {
                    INTERNET_PER_CONN_OPTION_LIST refreshList = new INTERNET_PER_CONN_OPTION_LIST();
                    refreshList.dwSize = 0;
                    refreshList.szConnection = IntPtr.Zero;
                    refreshList.dwOptionCount = 0;
                    refreshList.dwOptionError = 0;
                    InternetSetOption(IntPtr.Zero, (int)InternetOption.INTERNET_OPTION_REFRESH, ref refreshList, 0);
                }
            }
        }
        #endregion
    }
}
