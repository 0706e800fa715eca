/*
 * Drives a program-guide page. After the control template is applied, it looks up named template
 * parts, wires their events, and routes clicks, key presses and dialog results to the embedded
 * EPGControl. Favorite-group editing runs as a small state machine. Add or edit stores the group's
 * starting name and a new-group flag in fields and puts EPGControl into edit mode. Save, cancel,
 * discard or a close request then ends it, with each message-box part shown or hidden through its
 * Visibility. A half-second dispatcher timer keeps the clock property and the time line current.
 * OnPageEnter and OnPageLeave attach and detach a device-takeover listener for the current device
 * taken from the "IxdarelDirectory" resource.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using ObreVel.Controls;
using System.Windows.Input;
using ObreVel.Core;
using ObreVel.Managers;
using SlingSDK.Core;

namespace ObreVel.Pages
{
    public class PageEPG : PageBase
    {
        /// <summary>
        /// Base for generated group names. GenerateFavoriteGroupName appends 1, 2, 3 and so on
        /// directly, with no separator, until the name is unused.
        /// </summary>
        private const string NEW_FAVORITE_GROUP_NAME = "New favorites";
        /// <summary>
        /// Created and started in the constructor. It ticks on the dispatcher thread every 500 ms
        /// and drives CurrentDateTimeTimer_Elapsed.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer _currentDateTimeTimer;
        /// <summary>
        /// True when the group being edited was just created by the add button. DiscardChanges then
        /// deletes the group instead of restoring it, and CancelEditing counts any selected
        /// channels as a change.
        /// </summary>
        private bool _isAddNewFavoriteGroup;
        /// <summary>
        /// Group name captured when editing begins. DiscardChanges writes it back, and
        /// CancelEditing compares the current name against it to detect a rename.
        /// </summary>
        private string _savedFavoriteGroupName;
        /// <summary>
        /// Exit callback held from OnClosing until a button on a save prompt answers. Every handler
        /// that uses it invokes it and then clears it, so one close request runs it at most once.
        /// </summary>
        private ClosingDelegate _closingDelegate;
        /// <summary>
        /// Player entry whose DeviceTakenOver event OnPageEnter subscribes to. It is kept so that
        /// OnPageLeave can unsubscribe from the same object.
        /// </summary>
        private PlayerStruct _playerStruct;

        /// <summary>
        /// Defaults to true. It becomes false only while an existing group is edited and no EPG is
        /// available. Both a successful save and a discard set it back to true.
        /// </summary>
        public static DependencyProperty IsGroupNameEditableProperty = DependencyProperty.Register("IsGroupNameEditable", typeof(bool), typeof(PageEPG), new PropertyMetadata(true));
        public bool IsGroupNameEditable
        {
            get { return (bool)GetValue(IsGroupNameEditableProperty); }
            set { SetValue(IsGroupNameEditableProperty, value); }
        }

        /// <summary>
        /// Set to DateTime.Now on every timer tick, so anything bound to it lags the real clock by
        /// at most about half a second.
        /// </summary>
        public static DependencyProperty CurrentDateTimeProperty = DependencyProperty.Register("CurrentDateTime", typeof(System.DateTime), typeof(PageEPG));
        public System.DateTime CurrentDateTime
        {
            get { return (System.DateTime)GetValue(CurrentDateTimeProperty); }
            set { SetValue(CurrentDateTimeProperty, value); }
        }

        public PageEPG()
        {
            // A DispatcherTimer raises Tick on the UI thread, which lets the handler write
            // dependency properties without marshalling.
            _currentDateTimeTimer = new System.Windows.Threading.DispatcherTimer(System.Windows.Threading.DispatcherPriority.Normal);
            _currentDateTimeTimer.Interval = TimeSpan.FromMilliseconds(500);
            _currentDateTimeTimer.Tick += CurrentDateTimeTimer_Elapsed;
            _currentDateTimeTimer.Start();

            // A preview handler on the page sees key presses before the focused child does. This
            // lets KeyEventHandler choose between the search box and the guide grid.
            Keyboard.AddPreviewKeyDownHandler(this, KeyEventHandler);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Every part is fetched by name and wired only if it exists with the expected type, so
            // a template that lacks a part simply loses that feature.
            EPGControl epgControl = GetTemplateChild("PART_EPGControl") as EPGControl;
            if (epgControl != null)
            {
                // With EPG data available, fresh data is requested and the grid jumps to the
                // current time. Without it, nothing is fetched and the directory is only flagged
                // as loaded.
                if (IsEPGAvailable())
                {
                    epgControl.EPGDirectory.UpdateEPGData(true);
                    epgControl.GoToRealTime();
                }
                else
                {
                    epgControl.EPGDirectory.IsLoaded = true;
                }
            }

            ComboBox comboBoxFavoriteGroups = GetTemplateChild("PART_ComboBoxFavoriteGroups") as ComboBox;
            if(comboBoxFavoriteGroups != null)
            {
                comboBoxFavoriteGroups.SelectionChanged += new SelectionChangedEventHandler(ComboBoxFavoriteGroups_SelectionChanged);
            }

            Button buttonGotoRealTime = GetTemplateChild("PART_ButtonGotoRealTime") as Button;
            if (buttonGotoRealTime != null)
            {
                buttonGotoRealTime.Click += new RoutedEventHandler(ButtonGotoRealTime_Click);
            }
            
            // Listenen SelectionChanged event for the ListBoxEPGChannelsHeaders
            ListBox listBoxEPGChannelsHeaders = GetTemplateChild("PART_ListBoxEPGChannelsHeaders") as ListBox;
            if (listBoxEPGChannelsHeaders != null)
            {
                listBoxEPGChannelsHeaders.SelectionChanged += new SelectionChangedEventHandler(ListBoxEPGChannelsHeaders_SelectionChanged);
            }
            ListBox listBoxWeekDays = GetTemplateChild("PART_ListBoxWeekDays") as ListBox;
            if (listBoxWeekDays != null)
            {
                listBoxWeekDays.SelectionChanged += new SelectionChangedEventHandler(ListBoxWeekDays_SelectionChanged);
            }

            Button buttonResetSearchChannel = GetTemplateChild("PART_ButtonResetSearchChannel") as Button;
            if(buttonResetSearchChannel != null)
            {
               buttonResetSearchChannel.Click += new RoutedEventHandler(ButtonResetSearchChannel_Click);
            }

            Button buttonReloadEPG = GetTemplateChild("PART_ButtonReloadEPG") as Button;
            if (buttonReloadEPG != null)
            {
                buttonReloadEPG.Click += new RoutedEventHandler(ButtonReloadEPG_Click);
            }

            Button buttonAddFavGroup = GetTemplateChild("PART_ButtonAddFavoriteGroup") as Button;
            if (buttonAddFavGroup != null)
            {
                buttonAddFavGroup.Click += new RoutedEventHandler(ButtonAddFavoriteGroup_Click);
            }

            Button buttonEditFavGroup = GetTemplateChild("PART_ButtonEditFavoriteGroup") as Button;
            if(buttonEditFavGroup != null)
            {
                buttonEditFavGroup.Click += new RoutedEventHandler(ButtonEditFavoriteGroup_Click);
            }

            Button buttonRemoveFavGroup = GetTemplateChild("PART_ButtonRemoveFavoriteGroup") as Button;
            if (buttonRemoveFavGroup != null)
            {
                buttonRemoveFavGroup.Click += new RoutedEventHandler(ButtonRemoveFavoriteGroup_Click);
            }

            Button buttonSaveFavGroup = GetTemplateChild("PART_ButtonSaveFavoriteGroup") as Button;
            if(buttonSaveFavGroup != null)
            {
                buttonSaveFavGroup.Click += new RoutedEventHandler(ButtonSaveFavoriteGroup_Click);
            }

            Button buttonCancelEditing = GetTemplateChild("PART_ButtonCancelEditing") as Button;
            if (buttonCancelEditing != null)
            {
                buttonCancelEditing.Click += new RoutedEventHandler(ButtonCancelEditing_Click);
            }

            Button buttonAddChannel = GetTemplateChild("PART_ButtonAddChannel") as Button;
            if (buttonAddChannel != null)
            {
                buttonAddChannel.Click += new RoutedEventHandler(ButtonAddChannel_Click);
            }

            PageMessageBox msgBoxRemoveFavGroup = GetTemplateChild("PART_PageMessageBoxDelete") as PageMessageBox;
            if (msgBoxRemoveFavGroup != null)
            {
                // Confirmation for deleting a group. OK performs the removal and Cancel only hides
                // the box.
                msgBoxRemoveFavGroup.ButtonOk += PageMessageBoxDelete_ButtonOk;
                msgBoxRemoveFavGroup.ButtonCancel += PageMessageBoxDelete_ButtonCancel;
            }

            // The plain save prompt has two buttons, and its Cancel is wired to the same discard
            // handler as the closing prompt's Skip. Dismissing it therefore throws the edits away
            // rather than returning to editing.
            PageMessageBox msgBoxSaveFavGroup = GetTemplateChild("PART_PageMessageBoxSaveFavoriteGroup") as PageMessageBox;
            if(msgBoxSaveFavGroup != null)
            {
                msgBoxSaveFavGroup.ButtonOk += PageMessageBoxSave_ButtonOk;
                msgBoxSaveFavGroup.ButtonCancel += PageMessageBoxSave_ButtonNo;
            }

            // The prompt shown while the page is closing adds a third button. OK saves, Skip
            // discards and Cancel leaves the edits in place, and each of the three settles
            // _closingDelegate.
            PageMessageBox msgBoxSaveClosing = GetTemplateChild("PART_PageMessageBoxSaveFavoriteGroup2") as PageMessageBox;
            if(msgBoxSaveClosing != null)
            {
                msgBoxSaveClosing.ButtonOk += PageMessageBoxSave_ButtonOk;
                msgBoxSaveClosing.ButtonSkip += PageMessageBoxSave_ButtonNo;
                msgBoxSaveClosing.ButtonCancel += PageMessageBoxSave_ButtonCancel;
            }

            PageMessageBox msgBoxSpecifyName = GetTemplateChild("PART_PageMessageBoxSpecifyGroupName") as PageMessageBox;
            if(msgBoxSpecifyName != null)
            {
                // The empty-name and duplicate-name boxes only report the problem and hide
                // themselves. Edit mode stays on so the name can be corrected.
                msgBoxSpecifyName.ButtonOk += (s, a) => { msgBoxSpecifyName.Visibility = Visibility.Collapsed; };
            }

            PageMessageBox msgBoxNotUniqueName = GetTemplateChild("PART_PageMessageBoxNotUniqueName") as PageMessageBox;
            if (msgBoxNotUniqueName != null)
            {
                msgBoxNotUniqueName.ButtonOk += (s, a) => { msgBoxNotUniqueName.Visibility = Visibility.Collapsed; };
            }

            var msgBoxTakenOver = GetTemplateChild("PART_PageConflictManagerIxdarelTakenOver") as PageMessageBox;
            if (msgBoxTakenOver != null)
            {
                // PlayerStruct_DeviceTakenOver shows this box. Its OK discards the edits and
                // disconnects.
                msgBoxTakenOver.ButtonOk += MessageBoxTakenOver_ButtonOk;
            }

            PageAddFavChannel addFavChannelMsgPage = GetTemplateChild("PART_PageMessageAddFavChannel") as PageAddFavChannel;
            if(addFavChannelMsgPage != null)
            {
                addFavChannelMsgPage.ButtonOk += PageMessageBoxAddChannel_ButtonOk;
                addFavChannelMsgPage.ButtonCancel += PageMessageAddChannel_ButtonCancel;
            }

            PageMessageBox msgBoxGroupEmpty = GetTemplateChild("PART_PageMessageBoxEmptyGroup") as PageMessageBox;
            if (msgBoxGroupEmpty != null)
            {
                msgBoxGroupEmpty.ButtonOk += PageMessageBoxGroupEmpty_ButtonOk;
            }

            Button buttonWatchProgram = GetTemplateChild("PART_ButtonProgramWatch") as Button;
            if (buttonWatchProgram != null)
            {
                buttonWatchProgram.Click += new RoutedEventHandler(ButtonProgramWatch_Click);
            }

            Button buttonInfoProgram = GetTemplateChild("PART_ButtonProgramInformation") as Button;
            if (buttonInfoProgram != null)
            {
                buttonInfoProgram.Click += new RoutedEventHandler(ButtonProgramInformation_Click);
            }

            TextBox searchChannelTextBox = GetTemplateChild("PART_TextBoxSearchChannel") as TextBox;
            if (searchChannelTextBox != null)
            {
                // Focus is given at once if the box is already visible. The IsVisibleChanged
                // handler repeats this each time the box becomes visible later.
                if (searchChannelTextBox.IsVisible)
                {
                    Keyboard.Focus(searchChannelTextBox);
                }
                //For some reason it doesn't show the cursor after the page changed so we need
                //to be able to focus on the text box when the page changes.
                searchChannelTextBox.IsVisibleChanged += new DependencyPropertyChangedEventHandler(textBoxSearchChannel_IsVisibleChanged);
            }
        }

        /// <summary>
        /// Starts editing the selected group. The starting name is stored (or "" if no group is
        /// selected) and the new-group flag is cleared, so that CancelEditing and DiscardChanges
        /// treat the group as existing and restore it rather than delete it.
        /// </summary>
        private void ButtonEditFavoriteGroup_Click(object sender, RoutedEventArgs e)
        {
            EPGControl epgControl = GetTemplateChild("PART_EPGControl") as EPGControl;
            if (epgControl != null)
            {
                FavoriteGroup oldFavoriteGroup = epgControl.SelectedFavoriteGroup;
                _savedFavoriteGroupName = (oldFavoriteGroup != null) ? oldFavoriteGroup.Name : "";
                _isAddNewFavoriteGroup = false;

                // DiscardChanges is cleared before IsEditMode turns on, and DiscardChanges() sets
                // it before turning edit mode off. The flag therefore already holds its value
                // whenever IsEditMode changes.
                epgControl.DiscardChanges = false;
                epgControl.IsEditMode = true;

                // disable editing group name if EPG is available
                if(!IsEPGAvailable())
                {
                    // The name is locked only when no EPG is available. The flag is set on the
                    // TemplatedParent of the clicked button, the page whose template contains it.
                    FrameworkElement element = (FrameworkElement)sender;
                    PageEPG EPGPage = (PageEPG)element.TemplatedParent;
                    EPGPage.IsGroupNameEditable = false;
                }
            }
        }

        private void ButtonCancelEditing_Click(object sender, RoutedEventArgs e)
        {
            CancelEditing();
        }

        private void ButtonSaveFavoriteGroup_Click(object sender, RoutedEventArgs e)
        {
            SaveFavoriteGroup();
        }

        private void ButtonAddChannel_Click(object sender, RoutedEventArgs e)
        {
            PageBase addFavChannelMsgPage = GetTemplateChild("PART_PageMessageAddFavChannel") as PageBase;
            if(addFavChannelMsgPage != null)
            {
                // The add-channel dialog is shown over the page, and the preview video is hidden
                // while it is open. Either of the dialog's buttons shows the video again.
                addFavChannelMsgPage.Visibility = Visibility.Visible;
                ShowVideoWindow(false);
            }
        }

        private void ButtonProgramWatch_Click(object sender, RoutedEventArgs e)
        {
           // Navigation target is given by part name and handled by the base page.
           OnNavigationButtonClick("PART_ScreenPlayer");
        }

        private void ButtonProgramInformation_Click(object sender, RoutedEventArgs e)
        {
            // Opens a details page for the selected program by appending its EpisodeId to a fixed
            // listings address and passing the result to the "SelleVan" application resource.
            // Nothing happens if no program is selected.
            string strLink = "http://tvlistings.zap2it.com/tvlistings/ZCProgram.do?method=getDetail&pgmId=";
            EPGControl epgControl = GetTemplateChild("PART_EPGControl") as EPGControl;
            if ((epgControl != null) && (epgControl.EPGDirectory.SelectedProgram != null))
            {
                strLink += epgControl.EPGDirectory.SelectedProgram.EpisodeId;
                ObreVel.Core.SelleVan player = (ObreVel.Core.SelleVan)Application.Current.Resources["SelleVan"];
                if (player != null)
                {
                    player.OpenExternalLink(strLink);
                }
            }
        }

        /// <summary>
        /// While the search box has focus, only Return acts (it runs DoSearch), and no key is
        /// forwarded to the grid. The event is not marked handled, so typed keys still reach the
        /// box. In every other case the key goes to EPGControl.KeyDown for grid navigation.
        /// </summary>
        private void KeyEventHandler(object sender, KeyEventArgs e)
        {
            EPGControl epgControl = GetTemplateChild("PART_EPGControl") as EPGControl;
            TextBox searchChannelTextBox = GetTemplateChild("PART_TextBoxSearchChannel") as TextBox;
            if (searchChannelTextBox.IsFocused)
            {
                if (e.Key == Key.Return)
                {
                    DoSearch();
                }
                return;
            }
            else if (epgControl != null)
            {
                epgControl.KeyDown(e);
            }
        }

       /// <summary>
       /// Acknowledges that the device was taken over. Pending group edits are discarded first, so
       /// edit mode is not left open, and then the player resource is asked to disconnect.
       /// </summary>
       private void MessageBoxTakenOver_ButtonOk(object sender, RoutedEventArgs e)
       {
           var msgBox = (PageMessageBox)sender;
           msgBox.Visibility = Visibility.Collapsed;
           DiscardChanges();
           ObreVel.Core.SelleVan player = (ObreVel.Core.SelleVan)Application.Current.Resources["SelleVan"];
           player.RaiseDisconnect();
       }

        /// <summary>
        /// Shared by both save prompts. If validation fails, SaveFavoriteGroup opens another
        /// message box and edit mode stays true. That edit-mode value is what the closing callback
        /// receives, so the callback gets true when editing is still pending and false after a
        /// clean save.
        /// </summary>
        private void PageMessageBoxSave_ButtonOk(object sender, RoutedEventArgs e)
        {
            PageMessageBox msgBoxOwn = (PageMessageBox)sender;
            msgBoxOwn.Visibility = Visibility.Collapsed;
            SaveFavoriteGroup();
            if (_closingDelegate != null)
            {
                EPGControl epgControl = GetTemplateChild("PART_EPGControl") as EPGControl;
                bool isEditMode = (epgControl != null) ? epgControl.IsEditMode : false;
                _closingDelegate.Invoke(isEditMode);
                _closingDelegate = null;
            }
        }

        /// <summary>
        /// Plain prompt's Cancel and closing prompt's Skip. DiscardChanges always leaves edit mode,
        /// so the callback receives false.
        /// </summary>
        private void PageMessageBoxSave_ButtonNo(object sender, RoutedEventArgs e)
        {
            PageMessageBox msgBoxOwn = (PageMessageBox)sender;
            msgBoxOwn.Visibility = Visibility.Collapsed;
            DiscardChanges();
            if (_closingDelegate != null)
            {
                _closingDelegate.Invoke(false);
                _closingDelegate = null;
            }
        }

        /// <summary>
        /// Only the closing prompt uses this handler. Edits and edit mode are left untouched, so
        /// the callback receives true.
        /// </summary>
        private void PageMessageBoxSave_ButtonCancel(object sender, RoutedEventArgs e)
        {
            PageMessageBox msgBoxOwn = (PageMessageBox)sender;
            msgBoxOwn.Visibility = Visibility.Collapsed;
            if (_closingDelegate != null)
            {
                _closingDelegate.Invoke(true);
                _closingDelegate = null;
            }
        }

        /// <summary>
        /// Confirms the empty-group warning. The group is still being edited, so a pending closing
        /// callback receives true.
        /// </summary>
        private void PageMessageBoxGroupEmpty_ButtonOk(object sender, RoutedEventArgs e)
        {
            PageMessageBox msgBoxOwn = (PageMessageBox)sender;
            msgBoxOwn.Visibility = Visibility.Collapsed;
            if (_closingDelegate != null)
            {
                _closingDelegate.Invoke(true);
                _closingDelegate = null;
            }
        }

        /// <summary>
        /// Adds a manually described channel to the selected group. The channel is registered in
        /// the shared "EPGDirectory" resource, and the group also gets a composite key built from
        /// the same dialog values.
        /// </summary>
        private void PageMessageBoxAddChannel_ButtonOk(object sender, RoutedEventArgs e)
        {
            PageAddFavChannel addFavMessageBox = (PageAddFavChannel)sender;
            addFavMessageBox.Visibility = Visibility.Collapsed;
            ShowVideoWindow(true);

            EPGControl epgControl = GetTemplateChild("PART_EPGControl") as EPGControl;
            if (epgControl != null)
            {
                FavoriteGroup fg = epgControl.SelectedFavoriteGroup;
                EPGDirectory EPGDir = Application.Current.Resources["EPGDirectory"] as EPGDirectory;
                // Network text falls back to the channel name when no description is entered.
                string strChNetwork = (addFavMessageBox.ChannelDescription.Length > 0) ? addFavMessageBox.ChannelDescription : addFavMessageBox.ChannelName;
                EPGDir.AddNon_USA_FavChannel(addFavMessageBox.ShortcutChannelId, addFavMessageBox.ChannelName, strChNetwork, addFavMessageBox.ChannelNumber);
                // Key layout is id_number__name_network. For example, id "12", number "7", name
                // "ABC" and an empty description give "12_7__ABC_ABC".
                fg.Channels.Add((addFavMessageBox.ShortcutChannelId + "_" + addFavMessageBox.ChannelNumber + "__" + addFavMessageBox.ChannelName + "_" + strChNetwork));
                // Both preparation steps run after the group and the directory have changed, first
                // favorites and then data.
                epgControl.FavoriteGroupPreparation();
                epgControl.DataPreparation();
            }
        }

        private void PageMessageAddChannel_ButtonCancel(object sender, RoutedEventArgs e)
        {
            PageAddFavChannel addFavMessageBox = (PageAddFavChannel)sender;
            addFavMessageBox.Visibility = Visibility.Collapsed;
            ShowVideoWindow(true);
        }
        /// <summary>
        /// Hidden, unlike Collapsed, keeps the preview's layout space, so the page does not reflow
        /// while a dialog covers it.
        /// </summary>
        private void ShowVideoWindow(bool bShow)
        {
            UserControl VideoForm = GetTemplateChild("ChannelPreviewForm") as UserControl;
            if (VideoForm != null)
            {
                if (bShow)
                {
                    VideoForm.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    VideoForm.Visibility = System.Windows.Visibility.Hidden;
                }
            }
        }
        /// <summary>
        /// Removes the group at the combo box's selected index and then selects index 0, the first
        /// group. Nothing is removed when no group is selected.
        /// </summary>
        private void PageMessageBoxDelete_ButtonOk(object sender, RoutedEventArgs e)
        {
            PageMessageBox msgBoxRemoveFavGroup = (PageMessageBox)sender;
            msgBoxRemoveFavGroup.Visibility = Visibility.Collapsed;

            EPGControl epgControl = GetTemplateChild("PART_EPGControl") as EPGControl;
            if (epgControl != null)
            {
                ComboBox comboBoxFavoriteGroups = GetTemplateChild("PART_ComboBoxFavoriteGroups") as ComboBox;
                if ((comboBoxFavoriteGroups != null) && (comboBoxFavoriteGroups.SelectedItem != null))
                {
                    epgControl.RemoveFavoriteGroup(comboBoxFavoriteGroups.SelectedIndex);
                    comboBoxFavoriteGroups.SelectedIndex = 0;
                }
            }
        }

        private void PageMessageBoxDelete_ButtonCancel(object sender, RoutedEventArgs e)
        {
            PageMessageBox msgBoxRemoveFavGroup = (PageMessageBox)sender;
            msgBoxRemoveFavGroup.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Only shows the confirmation. The removal itself happens in
        /// PageMessageBoxDelete_ButtonOk.
        /// </summary>
        private void ButtonRemoveFavoriteGroup_Click(object sender, RoutedEventArgs e)
        {
            PageMessageBox msgBoxRemoveFavGroup = GetTemplateChild("PART_PageMessageBoxDelete") as PageMessageBox;
            if (msgBoxRemoveFavGroup != null)
            {
                msgBoxRemoveFavGroup.Visibility = Visibility.Visible;
            }
        }

        private void ButtonReloadEPG_Click(object sender, RoutedEventArgs e)
        {
            EPGControl epgControl = GetTemplateChild("PART_EPGControl") as EPGControl;
            if (epgControl != null)
            {
                // Same request that template application makes when EPG is available.
                epgControl.EPGDirectory.UpdateEPGData(true);
            }
        }
        /// <summary>
        /// Finds a channel from the search text. The text is lowercased and first tried as a
        /// channel number, then as a call-sign prefix over AllChannelList. The chosen channel's
        /// call sign is then located and selected by FindAndSelectChannelInList. Empty text does
        /// nothing.
        /// </summary>
        private void DoSearch()
        {
            TextBox searchChannelTextBox = (TextBox)GetTemplateChild("PART_TextBoxSearchChannel");
            string ChannelName = "";

            if (searchChannelTextBox != null)
            {
                if (searchChannelTextBox.Text == "")
                {
                    return;
                }
                EPGControl epgControl = this.GetTemplateChild("PART_EPGControl") as EPGControl;
                if (epgControl != null)
                {
                    EPGChannelCollection channels = epgControl.AllChannelList;
                    ChannelName = searchChannelTextBox.Text.ToLower();
                    int iNumber = 0;
                    // An integer parse is tried first, then a float parse. Either one succeeding
                    // marks the text as numeric. The comparison itself is still on strings, so
                    // "5.0" matches only a channel whose number is written "5.0", not "5".
                    bool bFindNumber = Int32.TryParse(ChannelName, out iNumber);
                    int iFirstBestMatch = -1;
                    float fNumber = 0;
                    if (!bFindNumber)
                    {
                        bFindNumber = float.TryParse(ChannelName, out fNumber);
                    }

                    // One pass over all channels. An exact number match returns at once. Otherwise
                    // the first channel whose lowercased call sign starts with the text is
                    // remembered, and this check also runs for numeric text.
                    for (int i = 0; i < channels.Count; ++i)
                    {
                        if (bFindNumber && (channels[i].ChannelNumber == ChannelName))
                        {
                            ChannelName = channels[i].CallSign.ToLower();
                            // ChannelPosition is one-based, so index 0 gives position 1.
                            epgControl.ChannelPosition = (i + 1);
                            FindAndSelectChannelInList(ref ChannelName);
                            return;
                        }
                        else if (iFirstBestMatch == -1)
                        {
                            if (channels[i].CallSign.ToLower().IndexOf(ChannelName) == 0)
                            {
                                iFirstBestMatch = i;
                            }
                        }
                    }
                    // With neither an exact number nor a prefix match, nothing is selected and the
                    // typed text stays in the box.
                    if (iFirstBestMatch != -1)
                    {
                        ChannelName = channels[iFirstBestMatch].CallSign.ToLower();
                        epgControl.ChannelPosition = (iFirstBestMatch + 1);
                        FindAndSelectChannelInList(ref ChannelName);
                        return;
                    }
                }
            }
        }
        private void ButtonResetSearchChannel_Click(object sender, RoutedEventArgs e)
        {
           DoSearch();
        }

        /// <summary>
        /// Searches FormedEPGChannelCollection, not AllChannelList, for the first call sign
        /// starting with the given lowercased text. That channel is selected, marked IsSelected,
        /// and the search box is cleared. If no entry matches, nothing changes. The ref argument is
        /// only read.
        /// </summary>
        private void FindAndSelectChannelInList(ref string searchString)
        {
            EPGControl epgControl = (EPGControl)GetTemplateChild("PART_EPGControl");
            EPGChannelCollection channels = epgControl.FormedEPGChannelCollection;

            for (int i = 0; i < channels.Count; ++i)
            {
                if (channels[i].CallSign.ToLower().IndexOf(searchString) == 0)
                {
                    epgControl.SelectChannel(channels[i]);
                    channels[i].IsSelected = true;
                    ClearSearchBox();
                    break;
                }
            }
        }

        /// <summary>
        /// Moves the guide to the chosen day while keeping the time of day. The whole-day count of
        /// the current tick position is compared with the WeekDay's TotalDays, and only the
        /// difference in days is added.
        /// </summary>
        private void ListBoxWeekDays_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                WeekDay selectedWeekDay = e.AddedItems[0] as WeekDay;
                EPGControl epgControl = GetTemplateChild("PART_EPGControl") as EPGControl;
                if (epgControl != null)
                {
                    // Whole days contained in the tick position, rounded down. For example, a
                    // position 738000.6 days in gives 738000.
                    long currentTotalDays = (long)Math.Floor(TimeSpan.FromTicks(epgControl.DateTimeTicksPosition).TotalDays);
                    long totalDaysDelta = selectedWeekDay.TotalDays - currentTotalDays;
                    if (totalDaysDelta != 0)
                    {
                        // Continuing the example, choosing a day with TotalDays 738002 gives a
                        // delta of 2. Two days of ticks are added, so the position becomes
                        // 738002.6 days, the same time of day. A negative delta moves backwards.
                        long newDate = epgControl.DateTimeTicksPosition + TimeSpan.FromDays(totalDaysDelta).Ticks;
                        epgControl.DateTimeTicksPosition = newDate;
                    }
                }
            }
        }

        /// <summary>
        /// Selects the clicked channel header in the grid and rebuilds its data. Deselection alone,
        /// which adds no items, is ignored.
        /// </summary>
        private void ListBoxEPGChannelsHeaders_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            EPGControl epgControl = GetTemplateChild("PART_EPGControl") as EPGControl;
            if (epgControl != null)
            {
                if (e.AddedItems.Count > 0)
                {
                    epgControl.SelectChannel(e.AddedItems[0] as EPGChannel);
                    epgControl.DataPreparation();
                }
            }
        }

        private void ButtonGotoRealTime_Click(object sender, RoutedEventArgs e)
        {
            EPGControl epgControl = GetTemplateChild("PART_EPGControl") as EPGControl;
            if (epgControl != null)
            {
                epgControl.GoToRealTime();
            }
        }

        /// <summary>
        /// Creates a group with a unique generated name, appends it and selects it in the combo
        /// box. Its name is stored and it is flagged as new, so that a discard deletes it again,
        /// and then edit mode is entered.
        /// </summary>
        private void ButtonAddFavoriteGroup_Click(object sender, RoutedEventArgs e)
        {
            EPGControl epgControl = GetTemplateChild("PART_EPGControl") as EPGControl;
            if (epgControl != null)
            {
                FavoriteGroup favoriteGroup = new FavoriteGroup();
                favoriteGroup.Name = GenerateFavoriteGroupName(epgControl.Favorites);

                epgControl.Favorites.Add(favoriteGroup);

                // set newly added favorite group as a selected group
                ComboBox comboBoxFavoriteGroups = GetTemplateChild("PART_ComboBoxFavoriteGroups") as ComboBox;
                if(comboBoxFavoriteGroups != null)
                {
                    comboBoxFavoriteGroups.SelectedItem = favoriteGroup;
                }
                _savedFavoriteGroupName = favoriteGroup.Name;
                _isAddNewFavoriteGroup = true;

                epgControl.IsEditMode = true;
            }
        }

        /// <summary>
        /// Tries the base name, then the base name followed by 1, 2 and so on. For example, with
        /// "New favorites" and "New favorites1" already taken, the result is "New favorites2".
        /// </summary>
        private string GenerateFavoriteGroupName(FavoriteGroupCollection collection)
        {
            string name = NEW_FAVORITE_GROUP_NAME;
            int index = 1;
            while (GroupNameExist(collection, name))
            {
                name = string.Format("{0}{1}", NEW_FAVORITE_GROUP_NAME, index);
                ++index;
            }

            return name;
        }

        /// <summary>
        /// Exact, case-sensitive comparison, so "new favorites" does not count as a clash with "New
        /// favorites".
        /// </summary>
        private bool GroupNameExist(FavoriteGroupCollection collection, string groupName)
        {
            foreach (FavoriteGroup group in collection)
            {
                if (group.Name == groupName)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Switching groups scrolls the channel list to the top, clears the selected program and
        /// channel, and empties the search box.
        /// </summary>
        private void ComboBoxFavoriteGroups_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // sroll to the top
            ScrollBar sbEPGChannelsTime = GetTemplateChild("PART_ScrollBarEPGChannelsNavigation") as ScrollBar;
            System.Windows.Input.RoutedCommand doScroll = ScrollBar.ScrollToTopCommand;
            doScroll.Execute(sbEPGChannelsTime, sbEPGChannelsTime);


            EPGControl epgControl = GetTemplateChild("PART_EPGControl") as EPGControl;
            epgControl.EPGDirectory.SelectedProgram = null;
            epgControl.EPGDirectory.SelectedChannel = null;
            ClearSearchBox();
        }

        /// <summary>
        /// Runs every 500 ms. It refreshes the clock property and lets EPGControl reposition its
        /// current-time line.
        /// </summary>
        private void CurrentDateTimeTimer_Elapsed(object sender, EventArgs e)
        {
            CurrentDateTime = DateTime.Now;

            EPGControl epgControl = GetTemplateChild("PART_EPGControl") as EPGControl;
            if (epgControl != null)
            {
                epgControl.UpdateTimeLineMargin();
            }
        }

        private void ClearSearchBox()
        {
            TextBox channelTextBox = GetTemplateChild("PART_TextBoxSearchChannel") as TextBox;
            channelTextBox.Text = "";
        }

        /// <summary>
        /// Prepares the guide each time the page is shown. It sets the visible channel count, lets
        /// the directory decide whether to jump to now, reloads favorites, and resets scroll,
        /// selection and search. It then subscribes to takeover notices for the current device.
        /// </summary>
        public override void OnPageEnter()
        {
            EPGControl epgControl = GetTemplateChild("PART_EPGControl") as EPGControl;
            if (epgControl != null)
            {
                if (IsEPGAvailable())
                {
                    // Fewer rows are shown when EPG data is available (12) than when it is not
                    // (18).
                    epgControl.MaxChannelsView = 12;
                }
                else
                {
                    epgControl.MaxChannelsView = 18;
                }

                // The directory's own enter step reports whether the grid should jump back to the
                // current time.
                bool isGoToRealTimeChannelsList = epgControl.EPGDirectory.OnPageEnter();
                if (isGoToRealTimeChannelsList)
                {
                    epgControl.GoToRealTime();
                }

                epgControl.LoadFavorites(); 

                // sroll to the top
                ScrollBar sbEPGChannelsTime = GetTemplateChild("PART_ScrollBarEPGChannelsNavigation") as ScrollBar;
                System.Windows.Input.RoutedCommand doScroll = ScrollBar.ScrollToTopCommand;
                doScroll.Execute(sbEPGChannelsTime, sbEPGChannelsTime);
           

                epgControl.EPGDirectory.SelectedProgram = null;
                epgControl.EPGDirectory.SelectedChannel = null;
                ClearSearchBox();
            }
            // With no current device, nothing is subscribed and _playerStruct keeps its previous
            // value.
            SlingDirectoryXAML sbDirectory = (SlingDirectoryXAML)(Application.Current.Resources["IxdarelDirectory"]);
            IxdarelXAML currentIxdarel = sbDirectory.CurrentIxdarel;
            if (currentIxdarel != null)
            {
                PlayersManager playersManager = PagePlayVideo.PlayersManager;
                _playerStruct = playersManager.GetPlayerStruct(currentIxdarel);
                _playerStruct.DeviceTakenOver += new PlayerStruct.DeviceTakenOverHandler(PlayerStruct_DeviceTakenOver);
            }
        }

        //For some reason it doesn't show the cursor after the page changed so we need
        //to be able to focus on the text box when the page changes.
        private void textBoxSearchChannel_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            TextBox box = (TextBox)sender;
            if (box.IsVisible == true)
            {
                Keyboard.Focus(box);
            }
        }

        /// <summary>
        /// Fills the takeover box with the taker's IP address and account id and then shows it.
        /// </summary>
        void PlayerStruct_DeviceTakenOver(PlayerStruct sender, DeviceTakenoverEventArgs args)
        {
            PageConflictManagerIxdarelTakenover msgPage = (PageConflictManagerIxdarelTakenover)this.GetTemplateChild("PART_PageConflictManagerIxdarelTakenOver");
            if (msgPage != null)
            {
                msgPage.IPAddress = args.TakerIpAddress;
                msgPage.Account = args.TakerId;
                msgPage.Visibility = System.Windows.Visibility.Visible;
            }
        }

        /// <summary>
        /// Notifies the directory, commits pending favorite-group changes, detaches the takeover
        /// listener and hides the takeover box. Removing a newly created delegate still works,
        /// because delegates compare equal when they share a target and a method.
        /// </summary>
        public override void OnPageLeave()
        {
            EPGControl epgControl = GetTemplateChild("PART_EPGControl") as EPGControl;
            if (epgControl != null)
            {
                epgControl.EPGDirectory.OnPageLeave();
                epgControl.CommitFavoriteGroupsChanges();
            }

            if(_playerStruct != null)
            {
                _playerStruct.DeviceTakenOver -= new PlayerStruct.DeviceTakenOverHandler(PlayerStruct_DeviceTakenOver);
            }

            var msgPage = (PageMessageBox)this.GetTemplateChild("PART_PageConflictManagerIxdarelTakenOver");
            if (msgPage != null)
            {
                msgPage.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        /// <summary>
        /// While a group is being edited, the close is cancelled and the three-button save prompt
        /// is shown. The exit callback is stored so a prompt button can resume or abandon the exit.
        /// Outside edit mode, the close proceeds untouched.
        /// </summary>
        public override void OnClosing(CancelEventArgs e, ClosingDelegate exitAction)
        {
            EPGControl epgControl = GetTemplateChild("PART_EPGControl") as EPGControl;
            if (epgControl != null && epgControl.IsEditMode)
            {
                PageMessageBox msgBoxSave = GetTemplateChild("PART_PageMessageBoxSaveFavoriteGroup2") as PageMessageBox;
                if(msgBoxSave != null)
                {
                    msgBoxSave.Visibility = Visibility.Visible;
                }
                // save the delegate for execution once user select Yes or No
                _closingDelegate = exitAction; 
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Prompts to save only when there is something to lose, and otherwise discards silently.
        /// </summary>
        private void CancelEditing()
        {
            EPGControl epgControl = GetTemplateChild("PART_EPGControl") as EPGControl;
            if(epgControl != null)
            {
                FavoriteGroup fGroup = epgControl.SelectedFavoriteGroup;
                // && binds tighter than ||, so changes exist if any of four things is true: a new
                // group has selected channels, the favorite channels changed, the name differs
                // from the stored one, or, with no EPG available, channels were added to the
                // group. For example, renaming an existing group alone makes the third term true.
                bool hasChanges = _isAddNewFavoriteGroup && epgControl.AreFavoriteChannelsSelected() || epgControl.IsFavoriteChannelsChanged() || fGroup.Name != _savedFavoriteGroupName || !IsEPGAvailable() && epgControl.AreChannelsAddedToGroup();
                if(hasChanges)
                {
                    PageMessageBox msgBoxSave = GetTemplateChild("PART_PageMessageBoxSaveFavoriteGroup") as PageMessageBox;
                    if(msgBoxSave != null)
                    {
                        msgBoxSave.Visibility = Visibility.Visible;
                    }
                }
                else
                {
                    DiscardChanges();
                }
            }
        }

        /// <summary>
        /// Does nothing outside edit mode. A new group is deleted. An existing group gets its
        /// stored name back and its channels restored through RestoreFavoriteGroup. Edit mode is
        /// then left and name editing is enabled again.
        /// </summary>
        private void DiscardChanges()
        {
            EPGControl epgControl = (EPGControl)GetTemplateChild("PART_EPGControl");
            if(epgControl != null && epgControl.IsEditMode)
            {
                if (_isAddNewFavoriteGroup)
                {
                    RemoveFavoriteGroup(epgControl);
                }
                else
                {
                    FavoriteGroup fGroup = epgControl.SelectedFavoriteGroup;
                    fGroup.Name = _savedFavoriteGroupName;
                    epgControl.RestoreFavoriteGroup();
                }
                epgControl.DiscardChanges = true;
                epgControl.IsEditMode = false;
                IsGroupNameEditable = true;
            }
        }

        /// <summary>
        /// Same removal as the delete confirmation: the selected index is removed and the selection
        /// returns to the first group.
        /// </summary>
        private void RemoveFavoriteGroup(EPGControl epgControl)
        {
            ComboBox comboBoxFavoriteGroups = GetTemplateChild("PART_ComboBoxFavoriteGroups") as ComboBox;
            if ((comboBoxFavoriteGroups != null) && (comboBoxFavoriteGroups.SelectedItem != null))
            {
                epgControl.RemoveFavoriteGroup(comboBoxFavoriteGroups.SelectedIndex);
                comboBoxFavoriteGroups.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// True only when the directory resource has a current device and that device reports EPG
        /// as available.
        /// </summary>
        private bool IsEPGAvailable()
        {
            SlingDirectoryXAML sbDirectory = Application.Current.FindResource("IxdarelDirectory") as SlingDirectoryXAML;
            return sbDirectory.CurrentIxdarel != null && sbDirectory.CurrentIxdarel.IsEPGAvailable;
        }

        /// <summary>
        /// Validates before leaving edit mode. An empty or duplicated name selects the matching
        /// message box. With EPG available, a group with no selected channels overrides either name
        /// error with the empty-group box. When no box is chosen, the save succeeds.
        /// </summary>
        private void SaveFavoriteGroup()
        {
            EPGControl epgControl = GetTemplateChild("PART_EPGControl") as EPGControl;
            if (epgControl != null)
            {
                // validate favorite group name
                string msgBoxName = null;

                switch (epgControl.ValidateFavoriteGroupName(epgControl.SelectedFavoriteGroup))
                {
                    case EPGControl.FavoriteGroupNameError.Empty:
                        msgBoxName = "PART_PageMessageBoxSpecifyGroupName";
                        break;
                    case EPGControl.FavoriteGroupNameError.Duplicated:
                        msgBoxName = "PART_PageMessageBoxNotUniqueName";
                        break;
                }

                // Checked after the name, so when both problems exist, only the empty-group box is
                // shown.
                if (IsEPGAvailable() && !epgControl.AreFavoriteChannelsSelected())
                {
                    msgBoxName = "PART_PageMessageBoxEmptyGroup";
                }

                if (msgBoxName != null)
                {
                    // A message box is shown only if its part exists, and the preview video is
                    // hidden while it is open. Edit mode stays on in this case.
                    PageBase msgBox = GetTemplateChild(msgBoxName) as PageBase;
                    if (msgBox != null)
                    {
                        msgBox.Visibility = Visibility.Visible;
                        ShowVideoWindow(false);
                    }
                }
                else
                {
                    // Success path: edit mode ends without setting DiscardChanges, so the edits
                    // stay in place. OnPageLeave later calls CommitFavoriteGroupsChanges.
                    epgControl.IsEditMode = false;
                    IsGroupNameEditable = true;
                }
            }
        }
    }
}
