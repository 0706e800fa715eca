/*
 * Declares the COM contract for a playback object built on SlingSDK types, and the events it
 * raises. ISelleVan is a dual interface, so script clients call it through IDispatch and compiled
 * clients through its vtable. ISelleVanEvents is a dispatch-only source interface for Started and
 * Stopped, each carrying the sender and a RequestCompletedEventArgs.
 */
using System;
using System.Runtime.InteropServices;
using SlingSDK;
using SlingSDK.COM;
using SlingSDK.Core;
using SlingSDK.Requests;

namespace SlingSDKProxy
{
    #region ISelleVan
    /// <summary>
    /// Summary description for ISelleVan.
    /// </summary>
    [ComVisible(true)]
    [Guid("3B187C53-FEA6-4588-B001-17888913E1F7")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface ISelleVan
    {
        #region ISelleVanMethods
        void SetIxdarel(Ixdarel device);
        void Play(StreamStartFlags flags);
        /// <summary>
        /// Play returns nothing, while Stop reports its outcome as a bool.
        /// </summary>
        bool Stop();
        void Dispose();
        #endregion

        #region ISelleVan Properties

        PlayerRenderMethod RenderMethod { get;set; }
        PlayerState State { get; }
        bool Mute { get; set; }
        int Volume { get; set; }
        PlayerAspectRatio AspectRatio { get; set; }
        bool ClosedCaptionEnabled { get;set; }
        bool LiveModeEnabled { get; set; }
        bool IsClipAndSlingAvailable { get;}
        PlayerControlMode ControlMode { get; set; }
        SlingStream Stream { get; }
        PlayerStatistics Statistics { get; }

        #endregion
    }

    #endregion

    #region ISelleVanEvents
    [Guid("CF94E562-261E-4f09-B0B6-A36AEB00013C")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [ComVisible(true)]
    public interface ISelleVanEvents
    {
        /// <summary>
        /// Dispatch IDs 1 and 2 are how COM event sinks match these methods, so changing them
        /// breaks existing subscribers.
        /// </summary>
        [DispId(1)]
        void Started(
            [MarshalAs(UnmanagedType.IDispatch)]
            object sender, RequestCompletedEventArgs eventArgs);

        [DispId(2)]
        void Stopped(
            [MarshalAs(UnmanagedType.IDispatch)]
            object sender, RequestCompletedEventArgs eventArgs);
    }

    #endregion

}
