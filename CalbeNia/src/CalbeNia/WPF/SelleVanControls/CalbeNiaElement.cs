/*
 * Background renderer element: plays the file named by Source (a path, relative ones against the
 * working directory) in a MediaElement, from the start again each time it ends. Stands in for the
 * DirectShow rendering element the background page places as PART_DShowPlayer.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace CalbeNia.WPF.SelleVanControls
{
    public class CalbeNiaElement : Decorator
    {
        public static readonly DependencyProperty SourceProperty = DependencyProperty.Register("Source", typeof(string), typeof(CalbeNiaElement),
            new PropertyMetadata(null, OnSourceChanged));

        private MediaElement _media;

        public CalbeNiaElement()
        {
            _media = new MediaElement();
            _media.LoadedBehavior = MediaState.Play;
            _media.MediaEnded += delegate { _media.Position = TimeSpan.Zero; _media.Play(); };
            Child = _media;
        }

        public string Source
        {
            get { return (string)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        private static void OnSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            string path = e.NewValue as string;
            ((CalbeNiaElement)d)._media.Source = string.IsNullOrEmpty(path) ? null : new Uri(Path.GetFullPath(path));
        }
    }
}
