/*
 * Holds one favourite group: an editable channel list, a snapshot of that list as first assigned,
 * and a modified flag. Assigning Channels or changing the Name dependency property marks the group
 * modified. The snapshot comes from the first list given to Channels, unless OrigChannels is set
 * directly, which always replaces it with a fresh copy.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace ObreVel.Controls
{
    [Serializable]
    public class ChannelList : System.Collections.Generic.List<string>, System.ICloneable
    {

        /// <summary>
        /// Shallow copy: a new list holding the same strings, so later adds or removes on one list
        /// leave the other unchanged.
        /// </summary>
        public object Clone()
        {
            ChannelList retVal = new ChannelList();
            retVal.AddRange(this);
            return retVal;
        }


    }


    public class FavoriteGroup : DependencyObject
    {

        private string _id = "";
        private ChannelList _channels = new ChannelList();
        private ChannelList _originalChannels = null;

        public string Name
        {
            get { return (string)GetValue(NameProperty); }
            set { SetValue(NameProperty, value); }
        }

        public ChannelList Channels
        {
            get { return _channels; }
            set
            {
                _channels = value;
                // Only the first assignment is copied into the snapshot, so OrigChannels keeps the
                // list as it stood before later edits. IsModified is set on every assignment, even
                // when the same list is assigned again.
                if (_originalChannels == null)
                {
                    _originalChannels = _channels.Clone() as ChannelList;
                }
                IsModified = true;

            }
        }

        public ChannelList OrigChannels
        {
            get { return _originalChannels; }
            set
            {
                if (_originalChannels != null)
                {
                    _originalChannels.Clear();
                    _originalChannels = null;
                }
                // Stores a copy rather than the caller's list, so later edits to the argument
                // don't change the snapshot.
                _originalChannels = value.Clone() as ChannelList;
            }
        }

        public string Id
        {
            get { return _id; }
            set { _id = value; }
        }

        public bool IsModified { get; set; }

        public static DependencyProperty NameProperty = DependencyProperty.Register("Name", typeof(string), typeof(FavoriteGroup), new PropertyMetadata(new PropertyChangedCallback(NameModified)));

        /// <summary>
        /// Runs on every change of Name, whether it is set from code or through a binding, and
        /// flags the group as modified.
        /// </summary>
        private static void NameModified(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            FavoriteGroup fg = (FavoriteGroup)d;
            fg.IsModified = true;
        }

    }
}
