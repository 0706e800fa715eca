/*
 * Keeps EPG channels in an observable list, ordered by their major.minor channel number as Load
 * inserts them. Load reads channels from a text reader. It folds any channel whose
 * ChannelID_Number is already present into that entry through AppendData and inserts the others at
 * their sorted place. The selleVan_ChannelsLoaded handler later drops entries that the current
 * television input does not carry.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using ObreVel;
using ObreVel.Utilities;
using ObreVel.Managers;

namespace ObreVel.Core
{
    public class EPGChannelCollection : ObservableCollection<EPGChannel>
    {
        public int OldMinIndex = -1;
        public int OldMaxIndex = -1;
        public EPGChannelCollection()
            : base()
        {

        }

        /// <summary>
        /// The reader must start with a line holding the channel count. A missing line converts to
        /// 0 and loads nothing, and non-numeric text throws. Each channel then reads its own lines
        /// through EPGChannel.Load, in sequence on the same reader.
        /// </summary>
        public void Load(System.IO.StreamReader streamReader)
        {
            int count = Convert.ToInt32(streamReader.ReadLine());
            for (int ch = 0; ch < count; ch++)
            {
                EPGChannel newChannel = new EPGChannel();
                newChannel.Load(streamReader);

                // merge channel capabilities that come from different ixdarel
                bool found = false;
                // Linear search by ChannelID_Number: a repeat folds into the first match, so Load
                // adds no second entry for an ID already present.
                for (int i = 0; i < this.Count; i++)
                {
                    if (this[i].ChannelID_Number == newChannel.ChannelID_Number)
                    {
                        this[i].AppendData(newChannel);
                        found = true;
                        break;
                    }
                }
                if (found == false)
                {
                    InsertInOrderToNumber(newChannel);
                }
            }
        }

        private void InsertInOrderToNumber(EPGChannel channel)
        {
            int index = 0;
            int newMajor;
            int newMinor;
            ExtractMajorAndMinorNumbers(channel.ChannelNumber, out newMajor, out newMinor);

            bool found = false;

            for (int i = 0; i < this.Count; ++i)
            {
                int frameworkListItemMajor;
                int frameworkListItemMinor;
                ExtractMajorAndMinorNumbers(this[i].ChannelNumber, out frameworkListItemMajor, out frameworkListItemMinor);
                index = i;

                // The new channel goes before the first entry whose major is larger, or whose
                // major is equal and whose minor is not smaller; if none matches, it is appended.
                // Example: with 2.1, 4.1, 4.3 and a new 4.2, index 0 is passed, 4.1 continues and
                // 4.3 stops at index 2, giving 2.1, 4.1, 4.2, 4.3.
                if (newMajor <= frameworkListItemMajor)
                {
                    if (newMajor == frameworkListItemMajor)
                    {
                        if (newMinor > frameworkListItemMinor)
                        {
                            continue;
                        }
                        found = true;
                        break;
                    }
                    found = true;
                    break;
                }
            }

            if (found)
            {
                this.Insert(index, channel);
            }
            else
            {
                this.Add(channel);
            }
        }

        private bool IsValid(string channelNumber)
        {
            bool valid = true;

            int major;
            int minor;
            // A channel number that is not numeric throws here, before the try below.
            ExtractMajorAndMinorNumbers(channelNumber, out major, out minor);

            SelleVan player = Application.Current.FindResource("SelleVan") as SelleVan;
            if (player.IsChannelsLoaded) // this method is only work, when ixdarel enter into stb
            {
                try
                {
                    SlingDirectoryXAML directory = Application.Current.TryFindResource("IxdarelDirectory") as SlingDirectoryXAML;
                    SlingSDK.Core.Input input = directory.CurrentIxdarel.Ixdarel.Inputs.CurrentInput;
                    SlingSDK.Core.TVChannelCollection channels = input.Channels;
                    // Only a television input is checked against its channel list, matching major
                    // and minor through PageRemoteControl.CompareChannels; any other input type
                    // keeps the channel.
                    if (input.Type == SlingSDK.Core.InputType.TelevisionInput)
                    {
                        valid = false;
                        foreach (SlingSDK.Core.TVChannel ch in channels)
                        {
                            if (Pages.PageRemoteControl.CompareChannels(major, minor, ch))
                            {
                                valid = true;
                                break;
                            }
                        }
                    }
                    else
                    {
                        valid = true;
                    }
                }
                catch
                {
                    // Channels that cannot be checked are kept, as when there are no inputs.
                    valid = true;
                }
            }
            else // Ixdarel is in Framework, it means, there are NO ANY inputs, so EPG channel must be valid for all ixdarel Input
            {
                valid = true;
            }

            return valid;
        }

        internal void selleVan_ChannelsLoaded(object sender, EventArgs e)
        {
            for (int i = 0; i < this.Count; i++)
            {
                if (!IsValid(this[i].ChannelNumber))
                {
                    // Stepping i back after RemoveAt re-checks the slot the next entry shifted
                    // into. Example: with a bad A and a good B, A is removed, i returns to 0 and B
                    // is checked.
                    this.RemoveAt(i);
                    i--;
                }
            }
        }

        private void ExtractMajorAndMinorNumbers(string channelNumber, out int major, out int minor)
        {
            major = -1;
            minor = -1;
            // Split yields at least one part, so major is always parsed. "7.2" gives 7 and 2, and
            // "7" gives 7 and -1, which sorts before 7.0 and up. Parts after the second are
            // ignored, and an empty string throws.
            string[] numbers = channelNumber.Split(new char[] { '.' });
            if (numbers.Length > 0)
            {
                major = Convert.ToInt32(numbers[0]);
            }
            if (numbers.Length > 1)
            {
                minor = Convert.ToInt32(numbers[1]);
            }
        }
    }
}
