/*
 * Windows Forms picture box that serves as the native video viewport: black, named
 * PART_ViewportCtrl, and hidden at zero size until placed. Mouse moves over it are passed to the
 * main window so faded controls can return, except while the resize flag is set. When resizing
 * starts while fading is on, the system cursor is hidden through ShowCursor.
 */
using System.Windows;
using System.Windows.Forms;
using System.Drawing;
using ObreVel.Core;
using ObreVel.Windows;

namespace ObreVel.Controls
{
    public class NativeVideoCtrl : PictureBox
    {
        public NativeVideoCtrl()
        {
            this.MouseMove += new MouseEventHandler(MouseMoveEventHandler);
            this.BackColor = System.Drawing.Color.Black;
            this.Name = "PART_ViewportCtrl";
        }
        
        /// <summary>
        /// Starts hidden at the origin with no size, so nothing shows until a caller sizes and
        /// shows it.
        /// </summary>
        protected override void OnCreateControl()
        {
            this.Location = new System.Drawing.Point(0,0);
            this.Size = new System.Drawing.Size(0, 0);
            this.Visible = false;

            base.OnCreateControl();
        }

        private System.Drawing.Point prevMouseLocation;

        private void MouseMoveEventHandler(object sender, MouseEventArgs e)
        {
            // fade out controls if mouse doesn't move for a long time
            try
            {
                // While the resize flag is set, a move only clears the flag and never reaches the
                // main window.
                if (!this.IsVideoResizing)
                {
                    SelleVanWindow win = (SelleVanWindow)System.Windows.Application.Current.MainWindow;

                    if (win == null)
                        return;

                    // Repeated events at the same point are ignored, so only a real change of
                    // position counts as activity.
                    if (prevMouseLocation != e.Location)
                        win.MouseMoveHandler();
                }
                else
                    this.IsVideoResizing = false;

                prevMouseLocation = e.Location;
            }
            catch {}
        }

        private bool _videoResizing = false;
        public bool IsVideoResizing
        {
            get { return _videoResizing; }
            set
            {
                _videoResizing = value;
                if (IsVideoResizing && IsFadeControls)
                    ShowCursor = false;
            }
        }

        private bool _fadecontrols = false;
        public bool IsFadeControls
        {
            get { return _fadecontrols; }
            set { _fadecontrols = value;}
        }

        private bool _showcursor = true;
        public bool ShowCursor
        {
            get { return _showcursor; }
            set
            {
                // The guard matters because Cursor.Show and Cursor.Hide keep a display count:
                // hiding twice would need two shows before the cursor came back.
                if (_showcursor == value) return;
                _showcursor = value;

                if (_showcursor)
                    System.Windows.Forms.Cursor.Show();
                else
                    System.Windows.Forms.Cursor.Hide();
            }
        }
    }    
}
