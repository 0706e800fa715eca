using System.Windows;
using SlingSDK.Core;

namespace ObreVel.Core
{
    /// <summary>
    /// The bindable wrapper of one video input of a device.
    /// </summary>
    public class InputXAML : DependencyObject
    {
        public InputXAML(Input input)
        {
            Input = input;
        }

        public Input Input { get; private set; }
    }
}
