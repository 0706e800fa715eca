/*
 * Wraps a FlashPlayerWrapper Windows Forms control in a WindowsFormsHost, which a WPF page places
 * through GetFlashPlayer. If the wrapper cannot be created, the host stays empty and Load, Play
 * and Stop do nothing. Callers check IsFlashPlayerAvailable rather than handle exceptions.
 */
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using System.Security.Permissions;
using System.Runtime.InteropServices;
using CalbeNia.WinForms.SelleVanControls;

namespace CalbeNia.WPF.SelleVanControls
{
    /// <summary>
    /// Represents flash player control
    /// </summary>
	[PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
	[ComVisible(true)]    
    public class FlashPlayer : DependencyObject
    {
        #region Public Properties

        /// <summary>
        /// Gets flash player's containing host 
        /// </summary>
        public WindowsFormsHost GetFlashPlayer
        {
            get
            {
                return _host;
            }
        }

        /// <summary>
        /// Indicates is it possible to play flash files
        /// </summary>
        public bool IsFlashPlayerAvailable
        {
            get
            {
                // True only when the wrapper exists and also reports itself available.
                return _flashWrapper != null && _flashWrapper.IsFlashPlayerAvailable;
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Constructs new object
        /// </summary>
        public FlashPlayer()
            : base()
        {
            // The host is created first, so GetFlashPlayer returns a host even when the wrapper
            // fails.
            _host = new WindowsFormsHost();
            // creating flashplayer instance
            try
            {
                // Any exception from the wrapper's constructor leaves _flashWrapper null and the
                // host without a child.
                _flashWrapper = new FlashPlayerWrapper();
                if (_flashWrapper != null)
                {
                    _host.Child = _flashWrapper;
                }
            }
            catch
            {
                // flash player will not work which is ok
            }
   
            _host.Margin = new Thickness(0);
        }

        /// <summary>
        /// Loads flash animation
        /// </summary>
        /// <param name="path">Path to flash file</param>
        public void Load(string path)
        {
            if (_flashWrapper == null)
            {
                return;
            }
            // Relative paths are resolved against the directory of the executing assembly;
            // Path.Combine returns a rooted path unchanged.
            string directory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            _flashWrapper.LoadMovie(Path.Combine(directory, path));
        }

        /// <summary>
        /// Plays flash animation
        /// </summary>
        public void Play()
        {
            // Does nothing when no wrapper was created.
            if (_flashWrapper == null)
            {
                return;
            }
            _flashWrapper.Play();
        }

        /// <summary>
        /// Stops flash animation
        /// </summary>
        public void Stop()
        {
            if (_flashWrapper == null)
            {
                return;
            }
            _flashWrapper.Stop();
        }
        #endregion

        #region Private members

        private WindowsFormsHost _host;
        private FlashPlayerWrapper _flashWrapper;

        #endregion
    }
}
