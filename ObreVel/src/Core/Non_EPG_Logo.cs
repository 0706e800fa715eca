/*
 * A shortcut channel of a country without program guide data, as the TV service lists it for
 * favourite channels: its id, command (the number tuned), caption, description, signature and
 * the address of its logo image.
 */
namespace ObreVel.Core
{
    public class Non_EPG_Logo
    {
        public string ShortcutChannelId { get; set; }

        public string Command { get; set; }

        public string Caption { get; set; }

        public string Description { get; set; }

        public string Signature { get; set; }

        public string Image { get; set; }
    }
}
