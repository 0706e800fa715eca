using System;
using System.Timers;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

using log4net;
using log4net.Appender;
using log4net.Layout;

namespace SlingSDKProxy
{
    /// <summary>
     /// There are no corresponding C# interfaces to IObjectSafety. Thus we need to provide
     /// the skeletons here
    /// </summary>
    [ComImport, 
        Guid("CB5BDC81-93C1-11CF-8F20-00805F2CD064"), 
        InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IObjectSafety {
        [MethodImpl (MethodImplOptions.PreserveSig)]
        int GetInterfaceSafetyOptions(ref Guid riid, out int supportedOptions, out int enabledOptions);

        [MethodImpl (MethodImplOptions.PreserveSig)]
       int SetInterfaceSafetyOptions(ref Guid riid, int optionSetMask, int enabledOptions);

 }
 
 	[Flags]
	internal enum InterfaceSafeConstant
	{
		InterfaceSafeForUntrustedCaller = 0x00000001,
		InterfaceSafeForUntrustedData 	= 0x00000002
	}
 
}
