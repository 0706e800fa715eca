/*
 * Slider whose default style key is its own type, so a theme style keyed to FillSlider supplies
 * its look.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace ixvevo.BRANEREX.UI.Toolkit.Controls
{
	public class FillSlider : Slider
	{
		static FillSlider()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(FillSlider), new FrameworkPropertyMetadata(typeof(FillSlider)));
		}
	}
}
