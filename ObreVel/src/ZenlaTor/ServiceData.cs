/*
 * The data the account and clip services hand over: a device record of the member (IxdarelInfo)
 * and the XML answers that RestSerializer reads (favourite channel groups with and without EPG,
 * the shortcut channels, the member's clips). Element names are the member names; a list member
 * stands for its elements repeated in place.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ObreVel.ZenlaTor
{
    /// <summary>
    /// One device record of the member, as AccountManagerRest sends and reads it.
    /// </summary>
    public class IxdarelInfo
    {
        public string Id { get; set; }
        public string FinderId { get; set; }
        public string Name { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string IPAddress { get; set; }
        public int Port { get; set; }
        public string LastIPAddress { get; set; }
        public int LastPort { get; set; }
        public string MacAddress { get; set; }
        public int ProductId { get; set; }
        public bool UseAddress { get; set; }
    }

    public class ShortcutChannels
    {
        [XmlElement]
        public List<ShortcutChannel> ShortcutChannel = new List<ShortcutChannel>();
    }

    public class ShortcutChannel
    {
        public string ShortcutChannelId;
        public string Description;
        public string Caption;
        public string Signature;
        public string Command;
        public string Image;
    }

    public class MemberShortcutFavourites
    {
        [XmlElement]
        public List<MemberShortcutFavourite> MemberShortcutFavourite = new List<MemberShortcutFavourite>();
    }

    public class MemberShortcutFavourite
    {
        public string MemberShortcutFavouriteId;
        public string Description;
        public MemberShortcutFavouriteChannels MemberShortcutFavouriteChannels;
    }

    public class MemberShortcutFavouriteChannels
    {
        [XmlElement]
        public List<MembershortcutFavouriteChannel> MembershortcutFavouriteChannel = new List<MembershortcutFavouriteChannel>();
    }

    public class MembershortcutFavouriteChannel
    {
        public string MemberShortcutFavouriteChannelId;
        public string ShortcutChannelId;
        public string Command;
        public string Caption;
        public string Description;
    }

    public class MemberFavouriteChannelLists
    {
        [XmlElement]
        public List<MemberFavouriteChannelList> MemberFavouriteChannelList = new List<MemberFavouriteChannelList>();
    }

    public class MemberFavouriteChannelList
    {
        public string FavouriteListId;
        public string FavouriteListName;
        public MemberFavouriteChannels MemberFavouriteChannels;
    }

    public class MemberFavouriteChannels
    {
        [XmlElement]
        public List<MemberFavouriteChannel> MemberFavouriteChannel = new List<MemberFavouriteChannel>();
    }

    public class MemberFavouriteChannel
    {
        public string StationNumber;
        public string ChannelNumber;
    }

    /// <summary>
    /// The ids of the member's clips.
    /// </summary>
    public class MemberClips
    {
        [XmlElement]
        public List<string> ClipId = new List<string>();
    }
}
