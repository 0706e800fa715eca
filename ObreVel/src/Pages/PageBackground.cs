using CalbeNia.WPF.SelleVanControls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace ObreVel.Pages
{
    public class PageBackground : PageBase
    {
        /// <summary>
        /// Background layer that contains all the DirectX rendered images and controls.
        /// </summary>
        private string sourceBackLayer = "PART_gridSourceBackLayer";
        /// <summary>
        /// Static layer to display a static image of the controls on the background layer. This improves performance.
        /// </summary>
        private string destinationBackLayer = "PART_gridDestinationBackLayer";
        /// <summary>
        /// Dependency Property to determine if the WPF controls should be optimized.
        /// </summary>
        public static readonly DependencyProperty IsOptimizeProperty =
            DependencyProperty.Register("IsOptimize", typeof(bool), typeof(PageBackground), new PropertyMetadata(true, new PropertyChangedCallback(IsOptimizeChangedCallback)));
        /// <summary>
        /// Create a snapshot of the source grid.
        /// The rendered image of the source grid becomes the background for the destination grid.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="destination"></param>
        private void ShootBackgroundGrid(Grid source, Grid destination)
        {
            ImageBrush imageBrush = null;
            int width = (int)source.ActualWidth;
            int height = (int)source.ActualHeight;

            RenderTargetBitmap mBitmap = new RenderTargetBitmap(width, height, 0.0, 0.0, PixelFormats.Pbgra32);
            source.Measure(new Size(width, height));
            source.Arrange(new Rect(0, 0, width, height));
            mBitmap.Render(source);

            mBitmap.Freeze();

            imageBrush = new ImageBrush(mBitmap);

            destination.Width = width;
            destination.Height = height;

            source.Visibility = System.Windows.Visibility.Hidden;
            destination.Background = imageBrush;
        }

        public PageBackground()
            : base()
        {
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
        }

        /// <summary>
        /// Determine whether to use the DirectShowRendering filer or normal GDI rendering.
        /// </summary>
        /// <returns>True:  DirectShowRendering, false: and not</returns>
        private bool CheckForDirectShowRendering()
        {
            string DShowRenderingPartName = "PART_DShowRendering";
            string ViewboxBackgroundPartName = "PART_ViewboxBackground";
            string DShowPlayerControlPartName = "PART_DShowPlayer";

            Viewbox viewboxDirectShowRendering = this.GetTemplateChild(DShowRenderingPartName) as Viewbox;
            Viewbox viewboxGDIRendering = this.GetTemplateChild(ViewboxBackgroundPartName) as Viewbox;
            CalbeNiaElement directShowPlayer = this.GetTemplateChild(DShowPlayerControlPartName) as CalbeNiaElement;

            if (directShowPlayer != null)
            {
                directShowPlayer.Source = ObreVel.SelleVanSettings.Default.DirectShowRenderingFilePath;
            }

            if ((viewboxDirectShowRendering != null) && (viewboxGDIRendering != null))
            {
                if (ObreVel.SelleVanSettings.Default.UseDirectShowRendering)
                {
                    viewboxDirectShowRendering.Visibility = Visibility.Visible;
                    viewboxGDIRendering.Visibility = Visibility.Hidden;
                }
                else
                {
                    viewboxDirectShowRendering.Visibility = Visibility.Hidden;
                    viewboxGDIRendering.Visibility = Visibility.Visible;
                }
            }
            return ObreVel.SelleVanSettings.Default.UseDirectShowRendering;
        }

        private void GetSourceGrid()
        {
            Grid sourceGrid = this.GetTemplateChild(sourceBackLayer) as Grid;

            if (sourceGrid != null)
            {
                sourceGrid.Loaded += new RoutedEventHandler(sourceGrid_Loaded);
            }
        }
        /// <summary>
        /// Create a rendered image on the destination grid when the source grid has been loaded.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void sourceGrid_Loaded(object sender, RoutedEventArgs e)
        {
            Grid sourceGrid = sender as Grid;
            Grid destinationGrid = this.GetTemplateChild(destinationBackLayer) as Grid;

            if (destinationGrid != null)
            {
                ShootBackgroundGrid(sourceGrid, destinationGrid);
            }
        }

        public bool IsOptimize
        {
            get
            {
                return (bool)GetValue(IsOptimizeProperty);
            }

            set
            {
                SetValue(IsOptimizeProperty, value);
            }
        }

        private static void IsOptimizeChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

    }
}
