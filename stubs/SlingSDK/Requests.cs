// Stand-in for the vendor device SDK: the request results and event arguments its devices report,
// and the worker thread on which a device's replies arrive.
using System;
using System.Collections.Generic;
using System.Threading;

namespace SlingSDK.Requests
{
    public enum RequestCompletionStatus
    {
        Complete,
        Success = Complete,
        Succeeded = Complete,
        Failed,
        Cancelled
    }

    /// <summary>
    /// The outcome of a request to a device; Result holds an SBILRequestError when it failed.
    /// </summary>
    public class RequestCompletedEventArgs : SlingSDK.Core.BaseEventArgs
    {
        public RequestCompletedEventArgs(RequestCompletionStatus status, object result)
        {
            Status = status;
            Result = result;
        }

        public RequestCompletionStatus Status { get; private set; }

        public object Result { get; private set; }
    }

    public class SBILRequestError
    {
        public SBILRequestError(int errorCode, int operationCode)
        {
            ErrorCode = errorCode;
            OperationCode = operationCode;
        }

        public int ErrorCode { get; private set; }

        public int OperationCode { get; private set; }
    }
}

namespace SlingSDK.Requests.Utility
{
    /// <summary>
    /// Runs an object's device work in the order posted, on a thread-pool thread, as a device's
    /// replies arrive off the caller's thread (on the dispatcher that made the object, if any).
    /// </summary>
    internal sealed class DeviceThread
    {
        readonly Queue<Action> _work = new Queue<Action>();
        // An object made on a WPF dispatcher's thread answers there, as the program's handlers,
        // which set dependency properties and show pages, need.
        readonly SynchronizationContext _dispatcher = SynchronizationContext.Current as System.Windows.Threading.DispatcherSynchronizationContext;
        bool _running;

        internal void Post(Action action)
        {
            if (_dispatcher != null)
            {
                _dispatcher.Post(delegate { action(); }, null);
                return;
            }
            lock (_work)
            {
                _work.Enqueue(action);
                if (_running)
                {
                    return;
                }
                _running = true;
            }
            ThreadPool.QueueUserWorkItem(Run);
        }

        void Run(object state)
        {
            while (true)
            {
                Action action;
                lock (_work)
                {
                    if (_work.Count == 0)
                    {
                        _running = false;
                        return;
                    }
                    action = _work.Dequeue();
                }
                action();
            }
        }
    }
}

namespace SMBridge.SBILBridge.Defs
{
    public enum SBILErrorCode
    {
        kSBILErr_LoginFailed = 0x0101,
        SBIL_ErrStreamCreateFailed_IxdarelPasswordProtected = 0x0201,
        SBIL_ErrStreamCreateFailed_CurrentUserAlreadyStreaming = 0x0202
    }
}

namespace SlingSDK.Core
{
    public class BaseEventArgs : EventArgs
    {
    }

    public class DeviceErrorEventArgs : BaseEventArgs
    {
    }

    public class DeviceTakenoverEventArgs : BaseEventArgs
    {
        public DeviceTakenoverEventArgs(string takerId, string takerIpAddress)
        {
            TakerId = takerId;
            TakerIpAddress = takerIpAddress;
        }

        public string TakerId { get; private set; }

        public string TakerIpAddress { get; private set; }
    }

    public class VideoLockChangeEventArgs : BaseEventArgs
    {
        public VideoLockChangeEventArgs(bool videoLockState)
        {
            VideoLockState = videoLockState;
        }

        public bool VideoLockState { get; private set; }
    }

    public class VideoFrameData
    {
        public int Width { get; set; }

        public int Height { get; set; }

        public IntPtr PixelData { get; set; }

        public int PixelDataSize { get; set; }
    }

    public class VideoFrameEventArgs : BaseEventArgs
    {
        public VideoFrameEventArgs(VideoFrameData videoFrameData)
        {
            VideoFrameData = videoFrameData;
        }

        public VideoFrameData VideoFrameData { get; private set; }
    }

    public class CurrentInputSwitchedEventArgs : BaseEventArgs
    {
    }
}
