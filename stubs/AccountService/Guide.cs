/*
 * Stand-in for the program guide service, in the AccountService stand-in: it serves, at the
 * address its config set names (SAC/epg_base and SAC/epg_grid_rest), the guide of a lineup for a
 * time window, in the line format that ObreVel's EPGChannelCollection.Load reads. The channels
 * and programs come from guide files given to LoadGuide (README: the format); nothing else is
 * listed.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace SelleVan.Stubs
{
    public partial class AccountService
    {
        private const string GUIDE_PATH = "/epg";
        private const string GUIDE_GRID = "/v1/lineup/<lineup-id>/grid";
        private const string GUIDE_TIME = "yyyy-MM-ddTHH:mm:ssZ";

        /// <summary>
        /// Fields of a guide file's channel lines: lineup, station id, number, call sign, station
        /// name, network, logo address.
        /// </summary>
        private readonly List<string[]> _guideChannels = new List<string[]>();

        /// <summary>
        /// Fields of a guide file's program lines: station id, start (UTC), minutes, episode id,
        /// title, description.
        /// </summary>
        private readonly List<string[]> _guidePrograms = new List<string[]>();

        /// <summary>
        /// Adds the channels and programs of a guide file; empty lines and lines starting with '#'
        /// are skipped.
        /// </summary>
        public void LoadGuide(TextReader reader)
        {
            lock (_lock)
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    string[] fields = line.Trim().Split('|');
                    if (fields[0] == "channel" && fields.Length == 8)
                    {
                        _guideChannels.Add(fields.Skip(1).ToArray());
                    }
                    else if (fields[0] == "program" && fields.Length == 7)
                    {
                        fields[2] = GuideTime(fields[2]).ToString(GUIDE_TIME, CultureInfo.InvariantCulture);
                        _guidePrograms.Add(fields.Skip(1).ToArray());
                    }
                    else if (fields[0].Length > 0 && !fields[0].StartsWith("#"))
                    {
                        throw new FormatException("not a guide line: " + line);
                    }
                }
            }
        }

        /// <summary>
        /// GET {epg_base}/v1/lineup/ID/grid?start=UTC&amount=MINUTES: a count line, then per channel
        /// of the lineup its line and the lines of its programs that overlap the window, in start
        /// order. An unknown lineup is 404.
        /// </summary>
        private string Guide(string verb, string path, NameValueCollection query)
        {
            Match m = Regex.Match(path, "^" + GUIDE_PATH + GUIDE_GRID.Replace("<lineup-id>", "([^/]+)") + "$");
            if (!m.Success)
            {
                throw new Refusal(404);
            }
            Expect(verb, "GET");
            DateTime start = GuideTime(query["start"]);
            DateTime end = start.AddMinutes(int.Parse(query["amount"], CultureInfo.InvariantCulture));
            List<string[]> channels = _guideChannels.Where(x => x[0] == m.Groups[1].Value).ToList();
            if (channels.Count == 0)
            {
                throw new Refusal(404);
            }

            StringBuilder answer = new StringBuilder();
            answer.Append(channels.Count).Append('\n');
            foreach (string[] channel in channels)
            {
                List<string[]> programs = _guidePrograms.Where(x => x[0] == channel[1] && GuideTime(x[1]) < end
                    && GuideTime(x[1]).AddMinutes(int.Parse(x[2], CultureInfo.InvariantCulture)) > start).OrderBy(x => GuideTime(x[1])).ToList();
                answer.Append(string.Join("|", channel.Skip(1))).Append('|').Append(programs.Count).Append('\n');
                foreach (string[] program in programs)
                {
                    answer.Append(string.Join("|", program.Skip(1))).Append('\n');
                }
            }
            return answer.ToString();
        }

        private static DateTime GuideTime(string text)
        {
            return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
        }

        /// <summary>
        /// The config set's SAC application, naming the guide service.
        /// </summary>
        private XElement GuideApplication()
        {
            return new XElement("application", new XAttribute("name", "SAC"),
                new XElement("epg_base", _baseUrl + GUIDE_PATH),
                new XElement("epg_grid_rest", GUIDE_GRID));
        }
    }
}
