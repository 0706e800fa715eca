/*
 * Stand-in for the TV service's shortcut channels, in the AccountService stand-in: per country,
 * the channels without a program guide that members can put in their favourite groups, with the
 * image of each one's logo, at the address its config set names (TVServices/shortcut_channels).
 * The channels are those given to AddShortcutChannel.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace SelleVan.Stubs
{
    public partial class AccountService
    {
        private const string SHORTCUT_CHANNELS = "/tvservices/rest/v1/country/<country-id>/shortcut/channels";

        private readonly Dictionary<int, List<XElement>> _shortcutChannels = new Dictionary<int, List<XElement>>();

        /// <summary>
        /// Adds a channel of the country; returns its id.
        /// </summary>
        public string AddShortcutChannel(int country, string caption, string command, string description, string image)
        {
            lock (_lock)
            {
                if (!_shortcutChannels.ContainsKey(country))
                {
                    _shortcutChannels[country] = new List<XElement>();
                }
                string id = NewId();
                _shortcutChannels[country].Add(new XElement("ShortcutChannel", new XElement("ShortcutChannelId", id), new XElement("Description", description),
                    new XElement("Caption", caption), new XElement("Command", command), new XElement("Image", image)));
                return id;
            }
        }

        /// <summary>
        /// GET with a ticket: the channels of the path's country; any other path is 404.
        /// </summary>
        private string ShortcutChannels(string verb, string path, NameValueCollection query)
        {
            Match m = Regex.Match(path, "^" + SHORTCUT_CHANNELS.Replace("<country-id>", "([0-9]+)") + "$");
            if (!m.Success)
            {
                throw new Refusal(404);
            }
            ByTicket(query);
            Expect(verb, "GET");
            List<XElement> channels;
            _shortcutChannels.TryGetValue(int.Parse(m.Groups[1].Value), out channels);
            return new XElement("ShortcutChannels", channels ?? Enumerable.Empty<XElement>()).ToString();
        }
    }
}
