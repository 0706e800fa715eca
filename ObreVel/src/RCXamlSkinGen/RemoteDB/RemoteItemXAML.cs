/*
 * Holds a remote catalogue entry's GUID, name and match level as WPF dependency properties, so the
 * values can take part in binding and change notification. Each CLR property only wraps GetValue
 * or SetValue on its registered property.
 */
namespace RCXamlSkinGen.RemoteDB
{
    using System.Windows;
    using System.Xml.Serialization;

    /// <summary>
    /// RemoteItemXAML
    /// </summary>
    public class RemoteItemXAML : DependencyObject
    {
        #region Public properties

        /// <summary>
        /// GUIDProperty
        /// </summary>
        public static DependencyProperty GUIDProperty = DependencyProperty.Register("GUID", typeof(string), typeof(RemoteItemXAML), new UIPropertyMetadata(""));

        /// <summary>
        /// Gets or sets GUID
        /// </summary>
        public string GUID
        {
            get
            {
                // Until a value is set, this returns the metadata default, which is an empty
                // string rather than null.
                return (string)GetValue(GUIDProperty);
            }

            set
            {
                // SetValue must run on the thread that owns this DependencyObject, because WPF
                // enforces thread affinity.
                SetValue(GUIDProperty, value);
            }
        }

        /// <summary>
        /// NameProperty
        /// </summary>
        public static DependencyProperty NameProperty = DependencyProperty.Register("Name", typeof(string), typeof(RemoteItemXAML), new UIPropertyMetadata(""));

        /// <summary>
        /// Gets or sets Name
        /// </summary>
        public string Name
        {
            // This Name is a dependency property registered on RemoteItemXAML itself, not
            // FrameworkElement.Name, so it joins no namescope.
            get
            {
                return (string)GetValue(NameProperty);
            }

            set
            {
                SetValue(NameProperty, value);
            }
        }

        /// <summary>
        /// MatchLevelProperty
        /// </summary>
        public static DependencyProperty MatchLevelProperty = DependencyProperty.Register("MatchLevel", typeof(int), typeof(RemoteItemXAML), new UIPropertyMetadata(0));

        /// <summary>
        /// Gets or sets MatchLevel
        /// </summary>
        public int MatchLevel
        {
            get
            {
                // The cast cannot fail, because the property is registered as int with a default
                // of 0 and WPF rejects values of other types.
                return (int)GetValue(MatchLevelProperty);
            }

            set
            {
                SetValue(MatchLevelProperty, value);
            }
        }

        #endregion
    }
}
