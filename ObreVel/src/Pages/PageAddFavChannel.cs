/*
 * The prompt that adds a channel of a country without program guide data to the favourite group
 * being edited (PageEPG reads it on OK). The channel is picked in PART_ChannelLogoList, the
 * shortcut channels that EPGDirectory's Non_EPG_Logos hold, whose pick fills in its caption,
 * number and description; PART_TextBoxFavName, PART_TextBoxFavNumber and
 * PART_TextBoxFavDescription can then be changed.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using ObreVel.Core;

namespace ObreVel.Pages
{
    public class PageAddFavChannel : PageMessageBox
    {
        private Selector _logoList;

        public string ShortcutChannelId
        {
            get
            {
                Non_EPG_Logo logo = _logoList != null ? _logoList.SelectedItem as Non_EPG_Logo : null;
                return logo != null ? logo.ShortcutChannelId : "";
            }
        }

        public string ChannelName
        {
            get { return GetTextBoxText("PART_TextBoxFavName"); }
        }

        public string ChannelNumber
        {
            get { return GetTextBoxText("PART_TextBoxFavNumber"); }
        }

        public string ChannelDescription
        {
            get { return GetTextBoxText("PART_TextBoxFavDescription"); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            _logoList = GetTemplateChild("PART_ChannelLogoList") as Selector;
            if (_logoList != null)
            {
                EPGDirectory epgDirectory = Application.Current.Resources["EPGDirectory"] as EPGDirectory;
                if (epgDirectory != null)
                {
                    _logoList.ItemsSource = epgDirectory.Non_EPG_Logos;
                }
                _logoList.SelectionChanged += new SelectionChangedEventHandler(LogoList_SelectionChanged);
            }
        }

        public override void OnPageEnter()
        {
            base.OnPageEnter();

            // Each channel starts from an empty entry.
            if (_logoList != null)
            {
                _logoList.SelectedIndex = -1;
            }
            SetTextToTextBox("PART_TextBoxFavName", "");
            SetTextToTextBox("PART_TextBoxFavNumber", "");
            SetTextToTextBox("PART_TextBoxFavDescription", "");
        }

        private void LogoList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Non_EPG_Logo logo = _logoList.SelectedItem as Non_EPG_Logo;
            if (logo != null)
            {
                SetTextToTextBox("PART_TextBoxFavName", logo.Caption);
                SetTextToTextBox("PART_TextBoxFavNumber", logo.Command);
                SetTextToTextBox("PART_TextBoxFavDescription", logo.Description);
            }
        }
    }
}
