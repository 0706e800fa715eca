/*
 * Extends the slider with a value label, a pixel length for the value and a hover preview. Pointer
 * moves compute the value under the pointer, snapped to ticks when enabled, along with its label
 * and length, and a press copies that preview into Value. Value changes, template application and
 * UpdateLengthValue recompute ValueLabel and LengthValue from Minimum, Maximum and the explicit
 * Width or Height. TicksLabels is a comma-separated list whose entries line up with Ticks by
 * index. Template elements can be resized by name and animated with storyboards looked up in their
 * own resources first, then in the application's.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Input;

namespace CalbeNia.WPF.SelleVanControls
{
	public class RectangleSlider : Slider
	{
		public static DependencyProperty UseAnimationProperty
			= DependencyProperty.Register("UseAnimation", typeof(bool), typeof(RectangleSlider), new PropertyMetadata(true));
		public static DependencyProperty LengthValueProperty
			= DependencyProperty.Register("LengthValue", typeof(double), typeof(RectangleSlider));
		public static DependencyProperty ValueLabelProperty
			= DependencyProperty.Register("ValueLabel", typeof(string), typeof(RectangleSlider));
		public static DependencyProperty expectedLengthValueProperty
			= DependencyProperty.Register("expectedLengthValue", typeof(double), typeof(RectangleSlider));
		public static DependencyProperty expectedValueProperty
			= DependencyProperty.Register("expectedValue", typeof(double), typeof(RectangleSlider));
		public static DependencyProperty expectedValueLabelProperty
			= DependencyProperty.Register("expectedValueLabel", typeof(string), typeof(RectangleSlider));
		public static DependencyProperty TicksLabelsProperty
			= DependencyProperty.Register("TicksLabels", typeof(string), typeof(RectangleSlider));
		public static DependencyProperty MinLabelProperty
			= DependencyProperty.Register("MinLabel", typeof(string), typeof(RectangleSlider));
		public static DependencyProperty MaxLabelProperty
			= DependencyProperty.Register("MaxLabel", typeof(string), typeof(RectangleSlider));
		/// <summary>
		/// Upper value bound for LengthValue updates in OnValueChanged; the default of positive
		/// infinity lets every value through.
		/// </summary>
		public static DependencyProperty CurPosProperty
			= DependencyProperty.Register("CurPos", typeof(double), typeof(RectangleSlider)
				, new UIPropertyMetadata(double.PositiveInfinity));

		public bool UseAnimation
		{
			get { return (bool)GetValue(UseAnimationProperty); }
			set { SetValue(UseAnimationProperty, value); }
		}

		public double LengthValue
		{
			get { return (double)GetValue(LengthValueProperty); }
			set
			{
				// Negative lengths are dropped, but only through this CLR setter; bindings and
				// styles that set the property directly skip the check.
				if (value >= 0)
				{
					SetValue(LengthValueProperty, value);
				}
			}
		}

		public string ValueLabel
		{
			get { return (string)GetValue(ValueLabelProperty); }
			set { SetValue(ValueLabelProperty, value); }
		}

		public double ExpectedLengthValue
		{
			get { return (double)GetValue(expectedLengthValueProperty); }
			set { SetValue(expectedLengthValueProperty, value); }
		}

		public double ExpectedValue
		{
			get { return (double)GetValue(expectedValueProperty); }
			set { SetValue(expectedValueProperty, value); }
		}

		public string expectedValueLabel
		{
			get { return (string)GetValue(expectedValueLabelProperty); }
			set { SetValue(expectedValueLabelProperty, value); }
		}

		public string TicksLabels
		{
			get { return (string)GetValue(TicksLabelsProperty); }
			set
			{
				SetValue(TicksLabelsProperty, value);
				// E.g. "Low,Mid,High" gives MinLabel "Low" and MaxLabel "High"; like the check
				// above, this runs only when the CLR setter is used.
				string[] labels = (TicksLabels ?? "").Split(',');
				MinLabel = labels.Length > 0 ? labels[0] : "";
				MaxLabel = labels.Length > 0 ? labels[labels.Length - 1] : "";
			}
		}

		public string MinLabel
		{
			get { return (string)GetValue(MinLabelProperty); }
			set { SetValue(MinLabelProperty, value); }
		}

		public string MaxLabel
		{
			get { return (string)GetValue(MaxLabelProperty); }
			set { SetValue(MaxLabelProperty, value); }
		}

		public double CurPos
		{
			get { return (double)GetValue(CurPosProperty); }
			set { SetValue(CurPosProperty, value); }
		}

		public RectangleSlider()
		{
			LengthValue = 0;
			ExpectedValue = 0;
			ExpectedLengthValue = 0;
		}

		protected void StartElementAnimation(string ElementName, string AnimationName)
		{
			var element = this.GetTemplateChild(ElementName) as FrameworkElement;
			if (element != null)
			{
				Storyboard storyboard = GetCurrentStoryboard(ElementName, AnimationName);
				if (storyboard != null)
				{
					element.BeginStoryboard(storyboard);
				}
			}
		}

		public void SetElementWidthTo(string ElementName, double widthValue)
		{
			var element = this.GetTemplateChild(ElementName) as FrameworkElement;
			if (element != null)
			{
				element.Width = widthValue;
			}
		}

		protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
		{
			// A press commits the hovered, already snapped value, so clicking jumps straight to
			// the pointer's position.
			Value = ExpectedValue;
			ValueLabel = expectedValueLabel;
			base.OnPreviewMouseDown(e);
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			Point p = e.GetPosition(this);
			// The pointer is clamped to the control; e.g. Minimum 0, Maximum 100, Width 200 and X
			// 50 give 25. Vertical mode maps the top edge to Minimum.
			if (Orientation == System.Windows.Controls.Orientation.Horizontal)
			{
				if (p.X < 0) p.X = 0;
				if (p.X > Width) p.X = Width;
				// Width and Height are the explicit sizes; if unset they are NaN, the > 0 test
				// fails and ExpectedValue keeps its last value.
				if (Width > 0)
					ExpectedValue = (Maximum - Minimum) * p.X / Width + Minimum;
			}
			else
			{
				if (p.Y < 0) p.Y = 0;
				if (p.Y > Height) p.Y = Height;
				if (Height > 0)
					ExpectedValue = (Maximum - Minimum) * p.Y / Height + Minimum;
			}
			if (IsSnapToTickEnabled)
			{
				if (Ticks != null && Ticks.Count > 0)
				{
					// Finds the tick pair around the value, using Minimum and Maximum as outer
					// bounds, and picks the nearer one, with ties going up. With Ticks 10,20,30 on
					// 0-100: 24 gives 20, 5 gives 10, and 80 gives 100.
					int i = 0;
					while (i + 1 < Ticks.Count && ExpectedValue > Ticks[i + 1]) ++i;
					if (ExpectedValue > Ticks[Ticks.Count - 1]) i = Ticks.Count;
					double a = i == 0 && ExpectedValue < Ticks[i] ? Minimum : (i < Ticks.Count ? Ticks[i] : Ticks[Ticks.Count - 1]);
					double b = i == 0 && ExpectedValue < Ticks[i] ? Ticks[i] : (i + 1 < Ticks.Count ? Ticks[i + 1] : Maximum);
					ExpectedValue = a == b ? a : ((ExpectedValue - a) / (b - a) < .5 ? a : b);
				}
				else if (TickFrequency > 0)
				{
					// Rounds to multiples of TickFrequency counted from zero, not from Minimum;
					// Math.Round sends halves to even, so 22.5 with frequency 5 gives 20.
					ExpectedValue = System.Math.Round(ExpectedValue / TickFrequency) * TickFrequency;
				}
			}
			expectedValueLabel = ValueToLabel(ExpectedValue);
			if (Orientation == System.Windows.Controls.Orientation.Horizontal)
				ExpectedLengthValue = CalcRelationFactor(Minimum, ExpectedValue, Maximum) * Width;
			else
				ExpectedLengthValue = CalcRelationFactor(Minimum, ExpectedValue, Maximum) * Height;
			base.OnMouseMove(e);
		}

		public string ValueToLabel(double value)
		{
			string text = "";
			if (IsSnapToTickEnabled)
			{
				if (TicksLabels != null && TicksLabels != "")
				{
					// Labels line up with Ticks by index; a value that isn't a tick, such as a
					// snapped Minimum or Maximum, gets an empty label.
					int n = Ticks.IndexOf(value);
					if (n < System.Int32.MaxValue && n > -1)
					{
						var labels = TicksLabels.Split(',');
						text = labels.Length > n ? labels[n] : "";
					}
				}
				else
				{
					text = (System.Math.Round(value, AutoToolTipPrecision)).ToString();
				}
			}
			else
			{
				text = (System.Math.Round(value, AutoToolTipPrecision)).ToString();
			}
			return text;
		}

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			ValueLabel = ValueToLabel(Value);
			if (Orientation == System.Windows.Controls.Orientation.Horizontal)
				LengthValue = Width * CalcRelationFactor(Minimum, Value, Maximum);
			else
				LengthValue = Height * CalcRelationFactor(Minimum, Value, Maximum);
		}

		protected override void OnValueChanged(double oldValue, double newValue)
		{
			base.OnValueChanged(oldValue, newValue);
			ValueLabel = ValueToLabel(newValue);
			// Only values at or below CurPos move LengthValue; the label updates either way.
			if (newValue <= CurPos)
			{
				if (Orientation == System.Windows.Controls.Orientation.Horizontal)
					LengthValue = Width * CalcRelationFactor(Minimum, newValue, Maximum);
				else
					LengthValue = Height * CalcRelationFactor(Minimum, newValue, Maximum);
			}
		}

		protected double CalcRelationFactor(double min, double cur, double max)
		{
			// Fraction of the range covered by cur, e.g. 25 on 0-100 gives 0.25; it isn't clamped,
			// and an empty or inverted range gives 0.
			double n = cur - min;
			double d = max - min;
			double r = 0;
			if (d > 0) r = n / d;
			return r;
		}

		protected Storyboard GetCurrentStoryboard(string NameElement, string NameStoryboard)
		{
			if (NameElement != null)
			{
				var element = GetTemplateChild(NameElement) as FrameworkElement;
				if (element != null)
				{
					var storyboard = element.Resources[NameStoryboard] as Storyboard;
					if (storyboard != null) return storyboard;
				}
			}
			// Falls back to application-wide resources when the element is missing or lacks the
			// storyboard; returns null if neither has it.
			return Application.Current.Resources[NameStoryboard] as Storyboard;
		}
		/// <summary>
		/// Recomputes label and length from the current Value and, unlike OnValueChanged, ignores
		/// CurPos.
		/// </summary>
		public void UpdateLengthValue()
		{
			ValueLabel = ValueToLabel(Value);
			if (Orientation == System.Windows.Controls.Orientation.Horizontal)
				LengthValue = Width * CalcRelationFactor(Minimum, Value, Maximum);
			else
				LengthValue = Height * CalcRelationFactor(Minimum, Value, Maximum);
		}
	}
}
