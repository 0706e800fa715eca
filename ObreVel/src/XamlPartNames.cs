/*
 * Holds the names that skin elements must carry so the player's screens can find them. The names
 * are grouped by screen: common buttons and storyboards, the system panel, the video screen's
 * menus and bottom panel, the navigator and its pages, the device directory, the EPG viewer, and
 * the account, encoding, connection, timeline and remote-control pages. Every member is a public
 * const string, so C# copies its text into each assembly that reads it when that assembly is
 * compiled. Changing a value therefore means rebuilding those assemblies and renaming the matching
 * skin elements to the same text.
 */
namespace ObreVel
{
    /// <summary>
    /// Names of parts are defined here
    /// </summary>
    public class XamlPartNames
    {
        #region Common Names

        /// <summary>
        /// Common parts names
        /// </summary>
        public const string PART_ButtonOk = "PART_ButtonOk";
        /// <summary>
        /// Most constants hold the same text as their identifier. Where the two differ further
        /// down, the string value is the name an element must use, not the identifier.
        /// </summary>
        public const string PART_ButtonApply = "PART_ButtonApply";
        public const string PART_ButtonCancel = "PART_ButtonCancel";
        public const string PART_ButtonBack = "PART_ButtonBack";
        public const string PART_ButtonSkip = "PART_ButtonSkip";
        public const string PART_ButtonClose = "PART_ButtonClose";
        /// <summary>
        /// XAML names are case-sensitive, so each value must match an element's name letter for
        /// letter, including its capitals.
        /// </summary>
        public const string PART_ButtonRefresh = "PART_ButtonRefresh";

        /// <summary>
        /// This smart-button name stands alone in the common group and keeps the usual PART_ prefix
        /// in its value.
        /// </summary>
        public const string PART_MediaSmartButton = "PART_MediaSmartButton";

        public const string PART_StoryboardScreenVisible = "PART_StoryboardScreenVisible";
        public const string PART_StoryboardScreenHide = "PART_StoryboardScreenHide";
        /// <summary>
        /// The two unlocking storyboard names are spelled "Part_" with a lower-case "art", unlike
        /// the "PART_" used elsewhere. Because names are matched by case, that spelling must be
        /// kept.
        /// </summary>
        public const string Part_UnlockingAnimationStoryboard1 = "Part_UnlockingAnimationStoryboard1";
        public const string Part_UnlockingAnimationStoryboard2 = "Part_UnlockingAnimationStoryboard2";
        #endregion

        #region Screens
        /// <summary>
        /// This is the main grid name for a screen, listed apart from the screens' own pages.
        /// </summary>
        public const string PART_ScreenMainGrid = "PART_ScreenMainGrid";

        #region System Panel
        /// <summary>
        /// These names cover the system panel: the panel page, its help, thumb and window buttons,
        /// and the two message boxes shown from it.
        /// </summary>
        public const string PART_pageSystemPanel = "PART_pageSystemPanel";
        /// <summary>
        /// PART_ButtonHelp differs from PART_buttonHelp in the device directory only by the case of
        /// the "b". They are two distinct names and both are needed.
        /// </summary>
        public const string PART_ButtonHelp = "PART_ButtonHelp";
        public const string PART_SystemPanelThumb = "PART_SystemPanelThumb";
        public const string PART_ButtonMinimize = "PART_ButtonMinimize";
        public const string PART_ButtonMaximize = "PART_ButtonMaximize";
        public const string PART_ButtonRestore = "PART_ButtonRestore";
        public const string PART_ButtonExit = "PART_ButtonExit";

        /// <summary>
        /// These two message-box names belong to the system panel group; neither has a page suffix
        /// in its value.
        /// </summary>
        public const string PART_MessageBoxClosing = "PART_MessageBoxClosing";
        public const string PART_MessageBoxLoginAsAdmin = "PART_MessageBoxLoginAsAdmin";
        #endregion

        #region Main Area Pages
        /// <summary>
        /// The main-area page names pair with buttons that open the device browser, EPG, log-in,
        /// setup assistant and clips screens.
        /// </summary>
        public const string PART_PageSettingsDialog = "PART_PageSettingsDialog";
        public const string PART_PagePlaybackControl = "PART_PagePlaybackControl";
        public const string PART_ButtonIxdarelBrowser = "PART_ButtonIxdarelBrowser";
        public const string PART_ButtonEPG = "PART_ButtonEPG";
        public const string PART_ButtonLogIn = "PART_ButtonLogIn";
        public const string PART_ButtonSetupAssistant = "PART_ButtonSetupAssistant";
        public const string PART_ButtonMyClips = "PART_ButtonMyClips";
        #endregion


        #region PART_ScreenVideo

        //MENU
        public const string PART_ScreenVideo_MenuPlayerSettings = "PART_menuPlayerSettings";

        //MENU - Inputs
        public const string PART_ScreenVideo_MenuItemInputs = "PART_MenuItemInputs";
        /// <summary>
        /// Each input menu identifier keeps a PART_ScreenVideo_ prefix that its value drops, so
        /// PART_ScreenVideo_MenuItemInputAntenna matches an element named
        /// PART_MenuItemInputAntenna. The player-settings, help and ratio items above and below
        /// follow the same rule, and the player-settings value also uses a lower-case "menu".
        /// </summary>
        public const string PART_ScreenVideo_MenuItemInputAntenna = "PART_MenuItemInputAntenna";
        public const string PART_ScreenVideo_MenuItemInputComponent = "PART_MenuItemInputComponent";
        public const string PART_ScreenVideo_MenuItemInputComposite = "PART_MenuItemInputComposite";
        public const string PART_ScreenVideo_MenuItemInputSVideo = "PART_MenuItemInputSVideo";

        /// <summary>
        /// The menu item's value differs from PART_PageEncodingOptions further down only in
        /// MenuItem versus Page, so the two refer to different elements.
        /// </summary>
        public const string PART_MenuItemEncodingOptions = "PART_MenuItemEncodingOptions";

        //MENU - Help
        public const string PART_ScreenVideo_MenuItemWelcomePage = "PART_MenuItemWelcomePage";           
        /// <summary>
        /// The help menu entries follow the same pattern: the value drops the screen prefix the
        /// identifier carries.
        /// </summary>
        public const string PART_ScreenVideo_MenuItemAbout = "PART_MenuItemAbout"; 
        
        //MENU - Ration
        public const string PART_ScreenVideo_MenuItemRatio_4x3  = "PART_MenuItemRatio_4x3";
        /// <summary>
        /// The ratio values write the shape as 4x3 and 16x9, with a lower-case x after an
        /// underscore.
        /// </summary>
        public const string PART_ScreenVideo_MenuItemRatio_16x9 = "PART_MenuItemRatio_16x9";

        //MENU - Zoom
        public const string PART_MenuItemZoom = "PART_MenuItemZoom";
        /// <summary>
        /// These are the zoom mode entries that sit next to PART_MenuItemZoom. PART_ButtonZoomMode
        /// and PART_ListZoomModes on the bottom panel are separately named elements.
        /// </summary>
        public const string PART_MenuItemNone = "PART_MenuItemNone";
        public const string PART_MenuItemLetterbox = "PART_MenuItemLetterbox";
        public const string PART_MenuItemPillarbox = "PART_MenuItemPillarbox";
        public const string PART_MenuItemWindowbox = "PART_MenuItemWindowbox";
        public const string PART_MenuItemAnamorphic = "PART_MenuItemAnamorphic";
        
        //MENU - Audio
        public const string PART_MenuItemAudioStereo = "PART_MenuItemAudioStereo";
        /// <summary>
        /// The audio channel entries are Stereo, Left, Right and Mono, each a separate menu item
        /// name.
        /// </summary>
        public const string PART_MenuItemAudioLeft = "PART_MenuItemAudioLeft";
        public const string PART_MenuItemAudioRight = "PART_MenuItemAudioRight";
        public const string PART_MenuItemAudioMono = "PART_MenuItemAudioMono";

        //BOTTOM PANEL
        public const string PART_CheckboxCloseMenu = "PART_CheckboxCloseMenu";
        /// <summary>
        /// The bottom-panel check boxes mix "Checkbox" and "checkBox" in their spelling, and each
        /// value must be kept as written.
        /// </summary>
        public const string PART_checkBoxPlay = "PART_checkBoxPlay";
        public const string PART_checkBoxMute = "PART_checkBoxMute";
        public const string PART_checkBoxRemoteControl = "PART_checkBoxRemoteControl";

        public const string PART_PageRemoteControl = "PART_PageRemoteControl";
        /// <summary>
        /// The value is "PART_GridRemoteContol", spelled exactly that way; the identifier and the
        /// skin must both use this text.
        /// </summary>
        public const string PART_PageRemoteControl_GridRemoteContol = "PART_GridRemoteContol";
        public const string PART_ScreenPlayer = "PART_ScreenPlayer";
        public const string PART_TimelineControl = "PART_TimelineControl";
        /// <summary>
        /// These are the buttons for jumping to the start of the buffer and back to live video; the
        /// timeline itself is PART_TimelineControl.
        /// </summary>
        public const string PART_ButtonBufferBegin = "PART_ButtonBufferBegin";
        public const string PART_ButtonToLiveVideo = "PART_ButtonToLiveVideo";
        public const string PART_ButtonDisconnect = "PART_ButtonDisconnect";
        public const string PART_ButtonClipAndSling = "PART_ButtonClipAndSling";
        public const string PART_ButtonResumeWatching = "PART_ButtonResumeWatching";
        /// <summary>
        /// The assistant window name sits among the bottom-panel buttons but names a window rather
        /// than a button.
        /// </summary>
        public const string PART_CNSAssistantWindow = "PART_CNSAssistantWindow";
        public const string PART_ButtonAudioType = "PART_ButtonAudioType";
        public const string PART_ButtonZoomMode = "PART_ButtonZoomMode";
        public const string PART_ListZoomModes = "PART_ListZoomModes";
                
        // PART_ScreenVideo- PART_PageZoom
        public const string PART_PageZoom = "PART_PageZoom";

        //PART_ScreenVideo - PART_PageAbout
        public const string PART_PageAbout = "PART_PageAbout";

        /// <summary>
        /// The clip view and flash player names stand alone within the video screen group.
        /// </summary>
        public const string PART_ViewClip = "PART_ViewClip";

        public const string PART_FlashPlayer = "PART_FlashPlayer";

        public const string PART_PageBackground = "PART_PageBackground";
        /// <summary>
        /// The preview's value is the short "PART_Preview", without the page name its identifier
        /// carries.
        /// </summary>
        public const string PART_PageBackground_Preview = "PART_Preview";
        /// <summary>
        /// Both back-layer values start with a lower-case "grid" even though the identifiers
        /// capitalise it.
        /// </summary>
        public const string PART_GridSourceBackLayer = "PART_gridSourceBackLayer";
        public const string PART_GridDestinationBackLayer = "PART_gridDestinationBackLayer";
        
        public const string PART_PagePlayVideo = "PART_PagePlayVideo";
        /// <summary>
        /// The play-video values are shorter than their identifiers: "PART_VideoGrid",
        /// "PART_InnerVideoGrid", "PART_VideoImage" and "PART_VideoWindowHost".
        /// </summary>
        public const string PART_PagePlayVideo_MainVideoGrid = "PART_VideoGrid";
        public const string PART_PagePlayVideo_InnerVideoGrid = "PART_InnerVideoGrid";
        public const string PART_PagePlayVideo_VideoImage = "PART_VideoImage";
        public const string PART_PagePlayVideo_VideoWindowHost = "PART_VideoWindowHost";
        #endregion
        #endregion

        #region Paths to Application Core Parts
        /// <summary>
        /// These values carry no PART_ prefix. "PrivoLor" is also the value of
        /// FieldsName.PrivoLorSettings.
        /// </summary>
        public const string PART_CoreIxdarelDirectory = "IxdarelDirectory";
        public const string PART_CorePrivoLor = "PrivoLor";
        public const string PART_CoreSelleVan = "SelleVan";
        /// <summary>
        /// Unlike its neighbours, this value is written in upper case with underscores.
        /// </summary>
        public const string PART_LAST_VISITED_PAGE = "LAST_VISITED_PAGE";
        #endregion

        #region Navigator
        /// <summary>
        /// The navigator's value is just "Navigator", while the page viewer and its grid keep the
        /// prefix.
        /// </summary>
        public const string PART_Navigator = "Navigator";
        public const string PART_PageViewer = "PART_PageViewer";        
        public const string PART_PageViewerGrid = "PART_PageViewerGrid";
        
        /// <summary>
        /// The navigator control's options, back and tab panel parts keep the PART_ prefix and
        /// match their identifiers.
        /// </summary>
        public const string PART_NavigatorControl = "PART_NavigatorControl";
        public const string PART_OptionsButton = "PART_OptionsButton";
        public const string PART_BackButton = "PART_BackButton";
        public const string PART_TabPanel = "PART_TabPanel";

        #region PART_PageWelcome

        /// <summary>
        /// The welcome page names include two skin choice buttons and a check box that stops the
        /// page from being shown again.
        /// </summary>
        public const string PART_PageWelcome = "PART_PageWelcome";
        public const string PART_ButtonOpenPlayer = "PART_ButtonOpenPlayer";
        public const string PART_ButtonOpenIxdarelBrowser = "PART_ButtonOpenIxdarelBrowser";
        public const string PART_ButtonOpenAccountCreation = "PART_ButtonOpenAccountCreation";
        public const string PART_CheckBoxDontShowAgain = "PART_CheckBoxDontShowAgain";
        public const string PART_ButtonRedSkin = "PART_ButtonRedSkin";
        public const string PART_ButtonBlueSkin = "PART_ButtonBlueSkin";
        #endregion


        #region PART_ScreenIxdarelDirectory

        /// <summary>
        /// The device directory screen holds the directory page, re-enter password, configuration
        /// assistant, conflict and connecting pages.
        /// </summary>
        public const string PART_ScreenIxdarelDirectory = "PART_ScreenIxdarelDirectory";

        #region PART_PageIxdarelDirectory

        /// <summary>
        /// The directory page uses lower-case "button" and "label" in both its identifiers and its
        /// values.
        /// </summary>
        public const string PART_PageIxdarelDirectory = "PART_PageIxdarelDirectory";
        public const string PART_labelDirectory = "PART_labelDirectory";
        public const string PART_buttonWatch = "PART_buttonWatch";
        public const string PART_buttonProperty = "PART_buttonProperty";
        public const string PART_buttonAdd = "PART_buttonAdd";
        public const string PART_buttonRemove = "PART_buttonRemove";
        public const string PART_buttonHelp = "PART_buttonHelp";
        /// <summary>
        /// This list box holds the directory's entries, and the watch, property, add and remove
        /// buttons act on it.
        /// </summary>
        public const string PART_listBoxIxdarel = "PART_listBoxIxdarel";
        #endregion

        #region PART_PageReEnterPassword

        /// <summary>
        /// The re-enter password page has only its page name in this group.
        /// </summary>
        public const string PART_PageReEnterPassword = "PART_PageReEnterPassword";
        #endregion

        #region Part_PageStartConfigAssistant

        /// <summary>
        /// The start-configuration assistant page likewise has only its page name here.
        /// </summary>
        public const string PART_PageStartConfigAssistant = "PART_PageStartConfigAssistant";
        #endregion

        #region Part_PageConflictManagerIxdarelTakenOver

        /// <summary>
        /// The taken-over page name belongs to the conflict manager group.
        /// </summary>
        public const string PART_PageConflictManagerIxdarelTakenOver = "PART_PageConflictManagerIxdarelTakenOver";
        #endregion

        #region Part_PageConflictManagerDialog

        /// <summary>
        /// The conflict dialog's status text and cancel button names follow its page name.
        /// </summary>
        public const string PART_PageConflictManagerDialog = "PART_PageConflictManagerDialog";
        public const string PART_ConflictDlgStatusMsg = "PART_ConflictDlgStatusMsg";

        /// <summary>
        /// This cancel-connection button is a separate name from the common PART_ButtonCancel.
        /// </summary>
        public const string PART_ButtonCancelConnection = "PART_ButtonCancelConnection";
        #endregion

        /// <summary>
        /// The connecting page is listed at the end of the directory screen's names.
        /// </summary>
        public const string PART_PageConnecting = "PART_PageConnecting";


        #endregion

        #region PART_PageIxdarelPrrpperties
        /// <summary>
        /// The value is "PART_PageEditIxdarelProperties", which adds "Edit" that the identifier
        /// does not have.
        /// </summary>
        public const string PART_PageIxdarelProperties = "PART_PageEditIxdarelProperties";

        /// <summary>
        /// The information page has only its page name here.
        /// </summary>
        public const string PART_PageIxdarelInformation = "PART_PageIxdarelInformation";

        public const string PART_PageAddIxdarel = "PART_PageAddIxdarel";
        /// <summary>
        /// These are the input fields of the add-device page: alias, administrator and
        /// save-password check boxes, password, finder ID, IP address, port and direct connection.
        /// </summary>
        public const string PART_TextBoxAlias = "PART_TextBoxAlias";
        public const string PART_CheckBoxLoginAsAdministrator = "PART_CheckBoxLoginAsAdministrator";
        public const string PART_CheckBoxSavePassword = "PART_CheckBoxSavePassword";
        public const string PART_PasswordBoxPassword = "PART_PasswordBoxPassword";
        public const string PART_TextBoxFinderID = "PART_TextBoxFinderID";
        public const string PART_TextBoxIPAddress = "PART_TextBoxIPAddress";
        public const string PART_TextBoxPort = "PART_TextBoxPort";
        public const string PART_CheckBoxDirectConnection = "PART_CheckBoxDirectConnection";
        /// <summary>
        /// The configure button closes the add-device group.
        /// </summary>
        public const string PART_ButtonConfigure = "PART_ButtonConfigure";
        #endregion

        #region EPGViewer
        /// <summary>
        /// These are the EPG page and its control. EPGDirectory below has no PART_ prefix.
        /// </summary>
        public const string PART_PageEPG = "PART_PageEPG";
        public const string PART_EPGControl = "PART_EPGControl";

        /// <summary>
        /// This value carries no PART_ prefix, unlike the EPG names around it.
        /// </summary>
        public const string EPGDirectory = "EPGDirectory";

        public const string PART_ComboBoxFavoriteGroups = "PART_ComboBoxFavoriteGroups";
        /// <summary>
        /// The favourite-group combo box and the edit-mode check box sit at the top of the EPG
        /// names.
        /// </summary>
        public const string PART_CheckBoxEditMode = "PART_CheckBoxEditMode";
        

        public const string PART_ButtonGotoRealTime = "PART_ButtonGotoRealTime";

        public const string PART_ListBoxEPGChannelsHeaders = "PART_ListBoxEPGChannelsHeaders";

        /// <summary>
        /// The day and hour sliders and the week-day list are separate names.
        /// </summary>
        public const string PART_SliderEPGDays = "PART_SliderEPGDays";

        public const string PART_ListBoxWeekDays = "PART_ListBoxWeekDays";

        public const string PART_SliderEPGHours = "PART_SliderEPGHours";

        /// <summary>
        /// The channel search box comes with its own reset button.
        /// </summary>
        public const string PART_TextBoxSearchChannel = "PART_TextBoxSearchChannel";
        public const string PART_ButtonResetSearchChannel = "PART_ButtonResetSearchChannel";        

        /// <summary>
        /// These are the reload button and the favourite-group add, edit, save, cancel and remove
        /// buttons.
        /// </summary>
        public const string PART_ButtonReloadEPG = "PART_ButtonReloadEPG";
        public const string PART_ButtonAddFavoriteGroup = "PART_ButtonAddFavoriteGroup";
        public const string PART_ButtonEditFavoriteGroup = "PART_ButtonEditFavoriteGroup";
        public const string PART_ButtonSaveFavoriteGroup = "PART_ButtonSaveFavoriteGroup";
        public const string PART_ButtonCancelEditing = "PART_ButtonCancelEditing";
        public const string PART_ButtonRemoveFavoriteGroup = "PART_ButtonRemoveFavoriteGroup";
        /// <summary>
        /// This delete message-box name sits with the favourite-group buttons.
        /// </summary>
        public const string PART_PageMessageBoxDelete = "PART_PageMessageBoxDelete";
        

        /// <summary>
        /// The watch and information buttons act on a programme.
        /// </summary>
        public const string PART_ButtonProgramWatch = "PART_ButtonProgramWatch";
        public const string PART_ButtonProgramInformation = "PART_ButtonProgramInformation";

        /// <summary>
        /// These are separate message boxes for the favourite-group checks: a name that is not
        /// unique, a missing name, saving and an empty group. SaveFavoriteGroup and
        /// SaveFavoriteGroup2 are two distinct names.
        /// </summary>
        public const string PART_PageMessageBoxNotUniqueName = "PART_PageMessageBoxNotUniqueName";
        public const string PART_PageMessageAddFavChannel = "PART_PageMessageAddFavChannel";
        public const string PART_PageMessageBoxSpecifyGroupName = "PART_PageMessageBoxSpecifyGroupName";
        public const string PART_PageMessageBoxSaveFavoriteGroup = "PART_PageMessageBoxSaveFavoriteGroup";
        public const string PART_PageMessageBoxSaveFavoriteGroup2 = "PART_PageMessageBoxSaveFavoriteGroup2";
        public const string PART_PageMessageBoxEmptyGroup = "PART_PageMessageBoxEmptyGroup";         

        /// <summary>
        /// This text box holds the favourite group's name.
        /// </summary>
        public const string PART_TextboxFavoriteGroupName = "PART_TextboxFavoriteGroupName";

        /// <summary>
        /// The scroll bar moves through the EPG channel list.
        /// </summary>
        public const string PART_ScrollBarEPGChannelsNavigation = "PART_ScrollBarEPGChannelsNavigation";

        //3rd party parts
        public const string ChannelPreviewForm = "ChannelPreviewForm";

        /// <summary>
        /// These are the add-channel button and the name, number and description text boxes used
        /// for a favourite channel.
        /// </summary>
        public const string PART_ButtonAddChannel = "PART_ButtonAddChannel";

        public const string PART_TextBoxFavName = "PART_TextBoxFavName";
        public const string PART_TextBoxFavNumber = "PART_TextBoxFavNumber";
        public const string PART_TextBoxFavDescription = "PART_TextBoxFavDescription";

        /// <summary>
        /// The channel logo list is the last EPG name.
        /// </summary>
        public const string PART_ChannelLogoList = "PART_ChannelLogoList";
        #endregion

        #region PART_PagePrivoLorsWebPage
        /// <summary>
        /// The accounts web page has only its page name here.
        /// </summary>
        public const string PART_PagePrivoLorsWebPage = "PART_PagePrivoLorsWebPage";        
        #endregion

        #region PART_PageSetupWizard
        /// <summary>
        /// The setup wizard page and its grid area are separate names.
        /// </summary>
        public const string PART_PageSetupWizard = "PART_PageSetupWizard";
        public const string PART_GridSetupWizardArea = "PART_GridSetupWizardArea";
        #endregion

        #region PART_PageIxdarelAbout
        /// <summary>
        /// PART_ERR_TXT is spelled in upper case with underscores, unlike the other names in this
        /// group.
        /// </summary>
        public const string PART_InfoPageStatusText = "PART_InfoPageStatusText";
        public const string PART_ERR_TXT = "PART_ERR_TXT";

        /// <summary>
        /// The copy-text and property list names sit with the status text.
        /// </summary>
        public const string PART_CopyPropertyText = "PART_CopyPropertyText";
        public const string PART_PropertyListView = "PART_PropertyListView";
        #endregion

        #region PART_ScreenPrivoLor

        #region PART_PagePrivoLor
        /// <summary>
        /// The inputs combo box is the only name in its group.
        /// </summary>
        public const string PART_ComboBoxInputs = "PART_ComboBoxInputs";
        #endregion

        #region PART_PageForgotPassword

        /// <summary>
        /// The LD prefix is shared by the forgot, create and logout buttons and by the e-mail,
        /// password and error fields, with PART_PageLogin between them.
        /// </summary>
        public const string PART_ButtonLDForgot = "PART_ButtonLDForgot";
        public const string PART_ButtonLDCreate = "PART_ButtonLDCreate";
        public const string PART_ButtonLDLogout = "PART_ButtonLDLogout";

        /// <summary>
        /// The e-mail field's name uses "Textbox" with a lower-case "b".
        /// </summary>
        public const string PART_TextboxLDEmail = "PART_TextboxLDEmail";

        /// <summary>
        /// The password field's name uses "Passwordbox" with a lower-case "b".
        /// </summary>
        public const string PART_PasswordboxLDPassword = "PART_PasswordboxLDPassword";

        /// <summary>
        /// The log-in page name sits between the LD field names.
        /// </summary>
        public const string PART_PageLogin = "PART_PageLogin";

        /// <summary>
        /// The error text block is the last name in the log-in group.
        /// </summary>
        public const string PART_TextblockLDError = "PART_TextblockLDError";

        #endregion

        #region PART_PageEPGConditions
        /// <summary>
        /// The EPG conditions page has only its page name here.
        /// </summary>
        public const string PART_PageEPGConditions = "PART_PageEPGConditions";
        #endregion
        #endregion

        #region PART_PageMyClipsConditions
        /// <summary>
        /// The clips conditions page has only its page name here.
        /// </summary>
        public const string PART_PageMyClipsConditions = "PART_PageMyClipsConditions";
        #endregion

        #region PART_PageEncodingOptions
        /// <summary>
        /// Manual and automatic modes are two radio buttons. The sliders and the presets list below
        /// belong to the same page.
        /// </summary>
        public const string PART_PageEncodingOptions = "PART_PageEncodingOptions";
        public const string PART_RadioButtonManualMode = "PART_RadioButtonManualMode";
        public const string PART_RadioButtonAutomaticMode = "PART_RadioButtonAutomaticMode";

        /// <summary>
        /// These four sliders cover video bitrate, frame rate, I-frame interval and smoothness.
        /// </summary>
        public const string PART_SliderVideoBitrate = "PART_SliderVideoBitrate";
        public const string PART_SliderVideoFPS = "PART_SliderVideoFPS";
        public const string PART_SliderIFrameInterval = "PART_SliderIFrameInterval";
        public const string PART_SliderVideoSmoothness = "PART_SliderVideoSmoothness";

        /// <summary>
        /// The audio bitrate slider has a rectangle name of its own alongside it.
        /// </summary>
        public const string PART_RectangleSliderAudioBitrate = "PART_RectangleSliderAudioBitrate";
        public const string PART_SliderAudioBitrate = "PART_SliderAudioBitrate";

        public const string PART_ListBoxPresets = "PART_ListBoxPresets";

        /// <summary>
        /// This original-settings button is a separate name from PART_ButtonOrigSettings on the
        /// connection page.
        /// </summary>
        public const string PART_ButtonOriginalSettings = "PART_ButtonOriginalSettings";

        /// <summary>
        /// These are three rectangle names for the local, internet and manual video resolution
        /// sliders.
        /// </summary>
        public const string PART_RectangleSliderVideoResLocal = "PART_RectangleSliderVideoResLocal";
        public const string PART_RectangleSliderVideoResInternet = "PART_RectangleSliderVideoResInternet";
        public const string PART_RectangleSliderVideoResManual = "PART_RectangleSliderVideoResManual";
        #endregion

        #region PART_PageConnectionSettings
        /// <summary>
        /// The Streaming names set the proxy for the stream. The Services names below repeat the
        /// server, user, password and port fields for services and add the choice of reusing the
        /// same proxy.
        /// </summary>
        public const string PART_RadioButtonDirectConnectionStreaming = "PART_RadioButtonDirectConnectionStreaming";
        public const string PART_RadioButtonUseProxySettingsStreaming = "PART_RadioButtonUseProxySettingsStreaming";
        public const string PART_TextBoxServerAddStreaming = "PART_TextBoxServerAddStreaming";
        public const string PART_AppliedWarnMessage = "PART_AppliedWarnMessage";
        public const string PART_TextBoxPasswordStreaming = "PART_TextBoxPasswordStreaming";
        public const string PART_TextBoxPortStreaming = "PART_TextBoxPortStreaming";
        public const string PART_TextBoxUserIDStreaming = "PART_TextBoxUserIDStreaming";
        /// <summary>
        /// The test button and its result text block belong to the streaming proxy group.
        /// </summary>
        public const string PART_ButtonTest = "PART_ButtonTest";
        public const string PART_TextBlockTestProxy = "PART_TextBlockTestProxy";

        /// <summary>
        /// The services group offers direct connection, the same proxy or a different proxy.
        /// </summary>
        public const string PART_RadioButtonDirectConnectionServices = "PART_RadioButtonDirectConnectionServices";
        public const string PART_RadioButtonUseSameProxyServices = "PART_RadioButtonUseSameProxyServices";
        public const string PART_RadioButtonUseDiffProxyServices = "PART_RadioButtonUseDiffProxyServices";
        public const string PART_TextBoxServerAddServices = "PART_TextBoxServerAddServices";        
        public const string PART_TextBoxUserIDServices = "PART_TextBoxUserIDServices";
        public const string PART_TextBoxPasswordServices = "PART_TextBoxPasswordServices";
        public const string PART_TextBoxPortServices = "PART_TextBoxPortServices";
        /// <summary>
        /// These original-settings and apply names close the connection page.
        /// </summary>
        public const string PART_ButtonOrigSettings = "PART_ButtonOrigSettings";
        public const string PART_ConnectionApply = "PART_ConnectionApply";
        #endregion

        #region PART_RemoteControls
        /// <summary>
        /// The value is "PART_RemoteControls", which differs from "PART_RemoteControl" and
        /// "PART_PageRemoteControl" elsewhere in this class by one letter or word.
        /// </summary>
        public const string PART_PageRemoteControls = "PART_RemoteControls";
        public const string PART_ListRemoteControls = "PART_ListRemoteControls";
        #endregion

        #region PART_PageMyClips
        /// <summary>
        /// The clips page has only its page name here.
        /// </summary>
        public const string PART_PageMyClips = "PART_PageMyClips";
        #endregion

        #region Timeline control
        /// <summary>
        /// These are the timeline's status text and its playback and frame-position sliders.
        /// </summary>
        public const string PART_TextBlockStatus = "PART_TextBlockStatus";

        public const string PART_SliderPlayback = "PART_SliderPlayback";

        public const string PART_SliderFramePos = "PART_SliderFramePos";

        /// <summary>
        /// The record range has separate begin and end sliders.
        /// </summary>
        public const string PART_SliderRecordBegin = "PART_SliderRecordBegin";
        public const string PART_SliderRecordEnd = "PART_SliderRecordEnd";
         
        /// <summary>
        /// The buffer, playback and record names each refer to a framework element.
        /// </summary>
        public const string PART_FrameworkElementBuffer = "PART_FrameworkElementBuffer";
        public const string PART_FrameworkElementPlayback = "PART_FrameworkElementPlayback";
         

        public const string PART_FrameworkElementRecord = "PART_FrameworkElementRecord";

        /// <summary>
        /// The timeline grid is named apart from its sliders and buttons.
        /// </summary>
        public const string PART_TimelineGrid = "PART_TimelineGrid";


        /// <summary>
        /// These are forward and backward buttons, a fast pair, and a reset-buffer button for the
        /// timeline.
        /// </summary>
        public const string PART_TimeLineForwardButton = "PART_TimeLineForwardButton";
        public const string PART_TimeLineFFButton = "PART_TimeLineFFButton";
        public const string PART_TimeLineBackwardButton = "PART_TimeLineBackwardButton";
        public const string PART_TimeLineFBButton = "PART_TimeLineFBButton";
        public const string PART_TimeLineResetBufferButton = "PART_TimeLineResetBufferButton";
        #endregion

        #region RemoteControl
        /// <summary>
        /// PART_RemoteControl here is a different name from PART_PageRemoteControl and from the
        /// "PART_RemoteControls" value.
        /// </summary>
        public const string PART_RemoteControl = "PART_RemoteControl";

        public const string PART_CheckBoxShowRemote = "PART_CheckBoxShowRemote";
        /// <summary>
        /// The showing and hiding names sit next to the show-remote check box.
        /// </summary>
        public const string PART_RemoteShowing = "PART_RemoteShowing";
        public const string PART_RemoteHiding = "PART_RemoteHiding";

        
        /// <summary>
        /// This name is for a 3D model plane.
        /// </summary>
        public const string PART_GeometryModel3DPlane = "PART_GeometryModel3DPlane";

        /// <summary>
        /// The remote has a sprite viewbox and a separate 3D viewbox, each with its own name.
        /// </summary>
        public const string PART_ViewboxRemoteSprite = "PART_ViewboxRemoteSprite";

        public const string PART_ViewboxRemote3D = "PART_ViewboxRemote3D";
        public const string PART_RemoteControl3D = "PART_RemoteControl3D";
        #endregion
        #endregion
    }
}
