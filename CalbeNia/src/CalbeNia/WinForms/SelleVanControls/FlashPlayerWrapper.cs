/*
 * Windows Forms host of the Shockwave Flash ActiveX control (ShockwaveFlash.ShockwaveFlash), called
 * through late binding since no interop assembly ships with the project. The constructor throws
 * where the control is not registered, so FlashPlayer leaves its host empty there.
 */
using System;
using System.Reflection;
using System.Windows.Forms;

namespace CalbeNia.WinForms.SelleVanControls
{
    public class FlashPlayerWrapper : AxHost
    {
        private const string FlashClsid = "d27cdb6e-ae6d-11cf-96b8-444553540000";

        private static bool? _isAvailable;

        public FlashPlayerWrapper()
            : base(FlashClsid)
        {
            if (!IsFlashPlayerAvailable)
                throw new InvalidOperationException("The Flash Player ActiveX control is not installed.");
        }

        /// <summary>
        /// True where an instance of the Flash control can be created; tried once per process.
        /// </summary>
        public bool IsFlashPlayerAvailable
        {
            get
            {
                if (_isAvailable == null)
                {
                    try
                    {
                        object flash = Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid(FlashClsid), true));
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(flash);
                        _isAvailable = true;
                    }
                    catch
                    {
                        _isAvailable = false;
                    }
                }
                return _isAvailable.Value;
            }
        }

        /// <summary>
        /// Loads the movie at the given path into layer 0, replacing the current one.
        /// </summary>
        public void LoadMovie(string path)
        {
            CallFlash("LoadMovie", 0, path);
        }

        public void Play()
        {
            CallFlash("Play");
        }

        public void Stop()
        {
            CallFlash("Stop");
        }

        private void CallFlash(string method, params object[] args)
        {
            object ocx = GetOcx();
            if (ocx == null)
                throw new InvalidActiveXStateException(method, ActiveXInvokeKind.MethodInvoke);
            ocx.GetType().InvokeMember(method, BindingFlags.InvokeMethod, null, ocx, args);
        }
    }
}
