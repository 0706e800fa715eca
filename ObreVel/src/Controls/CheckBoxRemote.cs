/*
 * A CheckBox with an extra Boolean dependency property that templates and triggers can read to
 * drive an animation.
 */
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows;

namespace ObreVel.Controls
{
    public class CheckBoxRemote : CheckBox
    {
        public static DependencyProperty RemoteCheckBoxAnimationProperty = DependencyProperty.Register("RemoteCheckBoxAnimation", typeof(bool), typeof(CheckBoxRemote));

         public CheckBoxRemote()
        {
            // Being a local value, this false outranks style setters.
            RemoteCheckBoxAnimation = false;
        }

        public bool RemoteCheckBoxAnimation
        {
            get { return (bool)GetValue(RemoteCheckBoxAnimationProperty); }
            set
            {
                SetValue(RemoteCheckBoxAnimationProperty, value);
            }
        }
    }
}
