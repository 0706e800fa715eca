/*
 * Slider whose press handler is empty, so pressing doesn't copy ExpectedValue into Value.
 */
using System.Windows;
using System.Windows.Input;

namespace CalbeNia.WPF.SelleVanControls
{
	public class PlaybackSlider : RectangleSlider
	{
		protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
		{
			//base-method not used as it not specifying mouse position
		}
	}
}
