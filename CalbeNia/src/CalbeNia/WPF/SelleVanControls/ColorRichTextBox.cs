/*
 * Paints the background of the selected range red each time the selection changes; nothing here
 * clears earlier ranges, so red backgrounds stay after the selection moves.
 */
namespace CalbeNia.WPF.SelleVanControls
{
    using System.Windows.Controls;
    using System.Windows;
    using System.Windows.Documents;
    using System.Windows.Media;

    public class ColorRichTextBox : RichTextBox
    {
      
        protected override void OnSelectionChanged(RoutedEventArgs e)
        {
            base.OnSelectionChanged(e);
            TextRange tr = new TextRange(this.Selection.Start, this.Selection.End);
            tr.ApplyPropertyValue(TextElement.BackgroundProperty, Brushes.Red); 
        }

    }
}
