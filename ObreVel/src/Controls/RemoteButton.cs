/*
 * One button of the on-screen remote, as the generated skin (XamlWPFGenerator) places it: its
 * image, its text in a ClickLabel styled by ForegroundStyle, its id, the IR code it sends
 * (RemoteCommand) and its keyboard shortcut. Only a press inside its hit geometry (the skin's
 * GeometryGroup keyed by the button's name, in button coordinates) counts; a button whose
 * geometry is empty takes presses anywhere. RemoteControl turns its clicks into RemoteEvents.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace ObreVel.Controls
{
    /// <summary>
    /// A Button whose look is built in code rather than taken from a style: a Grid that stacks an
    /// Image over a centred ClickLabel. The parts are bound to the button's own properties, and
    /// ClickLabel.IsClicked follows IsPressed, so the label reflects a held press. The template is
    /// created once in the static constructor, sealed, and assigned in every instance constructor.
    /// Left-button presses are filtered in the preview phase against a Geometry resource looked up
    /// by the button's Name, before Button's own press handling runs.
    /// </summary>
    public class RemoteButton : Button
    {
        /// <summary>
        /// The string properties (Id, RemoteCommand, ShortCut, Text) default to an empty string,
        /// while ImageSource and ForegroundStyle default to null.
        /// </summary>
        public static readonly DependencyProperty IdProperty = DependencyProperty.Register("Id", typeof(string), typeof(RemoteButton), new FrameworkPropertyMetadata(""));
        public static readonly DependencyProperty ImageSourceProperty = DependencyProperty.Register("ImageSource", typeof(ImageSource), typeof(RemoteButton));
        public static readonly DependencyProperty RemoteCommandProperty = DependencyProperty.Register("RemoteCommand", typeof(string), typeof(RemoteButton), new FrameworkPropertyMetadata(""));
        public static readonly DependencyProperty ShortCutProperty = DependencyProperty.Register("ShortCut", typeof(string), typeof(RemoteButton), new FrameworkPropertyMetadata(""));
        public static readonly DependencyProperty ForegroundStyleProperty = DependencyProperty.Register("ForegroundStyle", typeof(Style), typeof(RemoteButton));
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(RemoteButton), new FrameworkPropertyMetadata(""));

        /// <summary>
        /// The image with the label over it; the skin gives no template of its own.
        /// </summary>
        private static readonly ControlTemplate ButtonTemplate;

        /// <summary>
        /// Seal makes the template read-only, which is what allows the single instance to be shared
        /// by every RemoteButton.
        /// </summary>
        static RemoteButton()
        {
            FrameworkElementFactory grid = new FrameworkElementFactory(typeof(Grid));
            FrameworkElementFactory image = new FrameworkElementFactory(typeof(Image));
            image.SetBinding(Image.SourceProperty, TemplateBinding("ImageSource"));
            grid.AppendChild(image);

            FrameworkElementFactory label = new FrameworkElementFactory(typeof(ClickLabel));
            label.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Center);
            label.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
            label.SetBinding(ContentControl.ContentProperty, TemplateBinding("Text"));
            // Binding Style lets the skin restyle the label per button; with ForegroundStyle null
            // the label keeps its default style.
            label.SetBinding(FrameworkElement.StyleProperty, TemplateBinding("ForegroundStyle"));
            label.SetBinding(ClickLabel.IsClickedProperty, TemplateBinding("IsPressed"));
            grid.AppendChild(label);

            ButtonTemplate = new ControlTemplate(typeof(RemoteButton));
            ButtonTemplate.VisualTree = grid;
            ButtonTemplate.Seal();
        }

        public RemoteButton()
        {
            // Because this is a local value, it takes precedence over any Template setter in a
            // style applied to the button.
            Template = ButtonTemplate;
        }

        /// <summary>
        /// FrameworkElementFactory.SetBinding accepts a Binding, so the TemplatedParent source
        /// makes each path resolve against the RemoteButton that uses the template.
        /// </summary>
        private static Binding TemplateBinding(string path)
        {
            Binding binding = new Binding(path);
            binding.RelativeSource = RelativeSource.TemplatedParent;
            return binding;
        }

        public string Id
        {
            get { return (string)GetValue(IdProperty); }
            set { SetValue(IdProperty, value); }
        }

        public ImageSource ImageSource
        {
            get { return (ImageSource)GetValue(ImageSourceProperty); }
            set { SetValue(ImageSourceProperty, value); }
        }

        public string RemoteCommand
        {
            get { return (string)GetValue(RemoteCommandProperty); }
            set { SetValue(RemoteCommandProperty, value); }
        }

        public string ShortCut
        {
            get { return (string)GetValue(ShortCutProperty); }
            set { SetValue(ShortCutProperty, value); }
        }

        public Style ForegroundStyle
        {
            get { return (Style)GetValue(ForegroundStyleProperty); }
            set { SetValue(ForegroundStyleProperty, value); }
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // TryFindResource walks up the element tree to the application resources and returns
            // null when the key is missing; the as cast also gives null for a resource that is not
            // a Geometry.
            Geometry hitArea = TryFindResource(Name) as Geometry;
            // The press is rejected only when a non-empty geometry does not contain the point. For
            // example, with geometry bounds (10,10)-(40,40), a press at (5,5) fails FillContains
            // and is swallowed, while a press at (20,20) passes through.
            if (hitArea != null && !hitArea.Bounds.IsEmpty && !hitArea.FillContains(e.GetPosition(this)))
            {
                // Marking the preview event handled and skipping the base call stops the press
                // here, so no press state and no Click follow.
                e.Handled = true;
                return;
            }
            base.OnPreviewMouseLeftButtonDown(e);
        }
    }
}
