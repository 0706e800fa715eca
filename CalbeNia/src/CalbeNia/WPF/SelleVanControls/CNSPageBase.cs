/*
 * Base of the Clip'n'Sling assistant pages: a templated content control whose template buttons
 * PART_ButtonNext and PART_ButtonBack raise Next and Back. A missing part is skipped. The default
 * look is the CNSPageBase style in Themes/Generic.xaml; pages that add parts have their own style.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace CalbeNia.WPF.SelleVanControls
{
    public class CNSPageBase : ContentControl
    {
        public event EventHandler Next;
        public event EventHandler Back;

        static CNSPageBase()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CNSPageBase), new FrameworkPropertyMetadata(typeof(CNSPageBase)));
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            HookButton("PART_ButtonNext", delegate { Raise(Next); });
            HookButton("PART_ButtonBack", delegate { Raise(Back); });
        }

        /// <summary>
        /// Runs the handler on each Click of the named template button, if the template has it.
        /// </summary>
        protected void HookButton(string partName, RoutedEventHandler handler)
        {
            Button button = GetTemplateChild(partName) as Button;
            if (button != null)
            {
                button.Click += handler;
            }
        }

        protected void Raise(EventHandler handler)
        {
            if (handler != null)
                handler(this, EventArgs.Empty);
        }
    }
}
