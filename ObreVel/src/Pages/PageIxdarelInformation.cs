/*
 * Shows a read-only, sectioned list of a device's identity, LAN, WAN and audio/video input
 * settings, and lets the user copy one row as text. Entering the page or pressing refresh calls
 * Refresh, which opens a session first if none is open. The reply then flows through DeviceOpened,
 * the device ConfigurationLoaded event and the chosen input's ConfigurationLoaded event into
 * UpdateProperties, which rebuilds the collection behind the "IxdarelInfoDataSource" resource. A
 * login failure while opening shows the password dialog, whose OK button stores the credentials
 * and calls Refresh again. The bDisconnectAfterGettingProperties flag records that this page
 * opened the session, so leaving or cancelling can close it.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using SlingSDK.Core;
using SMBridge.SBILBridge.Defs;
using ObreVel.Core;
using ObreVel.Utilities;
using System.Windows.Controls;
using System.Windows.Data;
using System.Threading;

namespace ObreVel.Pages
{
    /// <summary>
    /// Page template parts are looked up by PART_ name each time they are needed, so every lookup
    /// tolerates a missing part except where a result is used without a null check.
    /// </summary>
    public class PageIxdarelInformation : PageBase
    {

        /// <summary>
        /// Registered without metadata, so the default is null until a caller or binding assigns
        /// the device; Refresh and the getters below must cope with that null.
        /// </summary>
        public static DependencyProperty IxdarelProperty =
            DependencyProperty.Register("Ixdarel", typeof(IxdarelXAML), typeof(PageIxdarelInformation));

        /// <summary>
        /// CLR wrapper over the dependency property; XAML bindings and styles read and write the
        /// property store directly and skip this wrapper.
        /// </summary>
        public IxdarelXAML Ixdarel
        {
            set { SetValue(IxdarelProperty, value); }
            get { return (IxdarelXAML)GetValue(IxdarelProperty); }
        }

    
        //--------------------------- Identity ---------------------
        public string Id
        {
            get
            {
                // Each display getter wraps the read in a try/catch, so a null page device, a null
                // SDK object or a throwing SDK property gives a localized placeholder instead of
                // an exception, and one unreadable field cannot stop UpdateProperties partway
                // through its list.
                try
                {
                    // The explicit cast throws when FinderId is not a string, and that exception
                    // is caught like any other, giving the placeholder text.
                    return (string)Ixdarel.Ixdarel.FinderId;
                }
                catch (Exception)
                {
                    return Messages.GetMessage("PageIxdarelInformation/empty");
                }
            }
        }

        public string Mac
        {
            get
            {
                try
                {
                    return Ixdarel.Ixdarel.MacAddressString;
                }
                catch (Exception)
                {
                    return Messages.GetMessage("PageIxdarelInformation/empty");
                }
            }
        }

        /// <summary>
        /// Unlike its neighbours, Alias falls back to an empty string rather than the localized
        /// placeholder, so a failed read leaves the Name row blank.
        /// </summary>
        public string Alias
        {
            get
            {
                try
                {
                    return Ixdarel.Ixdarel.Alias;
                }
                catch (Exception)
                {
                }
                return ""; 
            }
        }

        public string ProductSignature
        {
            get
            {
                try
                {
                    return Ixdarel.Ixdarel.ProductIdString;
                }
                catch (Exception)
                {
                    return Messages.GetMessage("PageIxdarelInformation/empty");
                }
            }
        }

        public string HardwareVersion
        {
            get
            {
                try
                {
                    // Numeric and version values are turned into text here. A null version object
                    // throws on ToString and lands in the catch block.
                    return Ixdarel.Ixdarel.HardwareVersion.ToString();
                }
                catch (Exception)
                {
                    return Messages.GetMessage("PageIxdarelInformation/empty");
                }
            }
        }

        public string IrBlasterVersion
        {
            get
            {
                try
                {
                    return Ixdarel.Ixdarel.IrVersion.ToString();
                }
                catch (Exception)
                {
                    return Messages.GetMessage("PageIxdarelInformation/empty");
                }
            }
        }

        public string FirmwareVersion
        {
            get
            {
                try
                {

                    // Format is the SDK's own text form of the firmware version; any failure while
                    // reading or formatting it gives the placeholder.
                    return Ixdarel.Ixdarel.FirmwareVersion.Format();
                }
                catch (Exception)
                {
                    return Messages.GetMessage("PageIxdarelInformation/empty");
                }
            }
        }

        public string FirmwareReleaseDate
        {
            get
            {
                try
                {
                    return Ixdarel.Ixdarel.FirmwareReleaseDate;
                }
                catch (Exception)
                {
                    return Messages.GetMessage("PageIxdarelInformation/empty");
                }
            }
        }

        private const string PROPERTY_INACCESSIBLE = "";

        //---------------------------------- LAN --------------------
        public string IPType
        {
            // The four address getters below turn the SDK's LAN values into strings and show the
            // placeholder on any exception.
            get {
                try
                {
                    return Ixdarel.Ixdarel.LanIpAddressType.ToString();
                }
                catch (Exception)
                {
                    return Messages.GetMessage("PageIxdarelInformation/empty");
                }
            }
        }

        public string IPAddress
        {
            get {
                try
                {
                    return Ixdarel.Ixdarel.LanIPAddress.ToString();
                }
                catch (Exception)
                {
                    return Messages.GetMessage("PageIxdarelInformation/empty");
                }
            }
        }

        public string IPSubnetMask
        {
            get {
                try
                {
                    return Ixdarel.Ixdarel.LanSubnetMask.ToString();  
                }
                catch (Exception)
                {
                    return Messages.GetMessage("PageIxdarelInformation/empty");
                }
            }
        }

        public string GatewayIP
        {
            get {
                try
                {
                    return Ixdarel.Ixdarel.LanDefaultGateway.ToString();
                }
                catch (Exception)
                {
                    return Messages.GetMessage("PageIxdarelInformation/empty");
                }
            }
        }

        public string Port
        {
            // Same fallback as the other getters, written with a local variable; the LanPort value
            // is shown as it is, with no range check.
            get { 
                string lanPort;
                try
                {
                    lanPort = Ixdarel.Ixdarel.LanPort.ToString();
                }
                catch (Exception)
                {
                    lanPort = Messages.GetMessage("PageIxdarelInformation/empty");
                }
                return lanPort;
            }
        }

        public string LastConflictedIP
        {
            get {
                try
                {
                    // Reached through the session object, so a null session also ends in the catch
                    // block.
                    string conflictedIP = Ixdarel.Ixdarel.Session.LastConflictedIP.ToString();
                    if (conflictedIP.Length > 0)
                    {
                        return conflictedIP;
                    }
                    else
                    {
                        return Messages.GetMessage("PageIxdarelInformation/empty");
                    }
                }
                catch (Exception)
                {
                    return Messages.GetMessage("PageIxdarelInformation/empty");
                }
            }
        }

        public string UPNP_IGD_Router_IP
        {
            get { 
                try
                {
                    string igdDiscoveredRouterIP = Ixdarel.Ixdarel.RouterIPAddress;
                    // A null RouterIPAddress throws on Length and is caught, so null, empty and
                    // failing reads all show the placeholder.
                    if (igdDiscoveredRouterIP.Length > 0)
                    {
                        return igdDiscoveredRouterIP;
                    }
                    else
                    {
                        return Messages.GetMessage("PageIxdarelInformation/empty");
                    }
                }
                catch (Exception)
                {
                    return Messages.GetMessage("PageIxdarelInformation/empty");
                }
            }
        }

        public string UPNP_IGD_Router_Port
        {
            get { 
                string igdDiscoveredPort;
                try
                {
                   igdDiscoveredPort = Ixdarel.Ixdarel.RouterPort.ToString();
                }
                catch (Exception)
                {
                    igdDiscoveredPort = Messages.GetMessage("PageIxdarelInformation/empty");
                }
                return igdDiscoveredPort;
            }
        }

        public string UPNP_URI
        {
            get { 
                try
                {
                    return Ixdarel.Ixdarel.RouterUrl;
                }
                catch (Exception)
                {
                    return Messages.GetMessage("PageIxdarelInformation/empty");
                }
            }
        }

        //------------------------------------------- WAN---------------------------------
        public string WANAccess
        {
            get { 
                try
                {
                    // For the yes/no rows a failed read shows "No" rather than the placeholder, so
                    // an unreadable device looks the same as a disabled feature.
                    return Ixdarel.Ixdarel.IsWanAccessEnabled ? Messages.GetMessage("PageIxdarelInformation/Yes") : Messages.GetMessage("PageIxdarelInformation/No");
                }
                catch (Exception)
                {
                    return Messages.GetMessage("PageIxdarelInformation/No");
                }
            }
        }

        public string RemoteConfiguration
        {
            get
            {
                try
                {
                    // Same yes/no mapping and "No" fallback as WANAccess, but it reads the
                    // configured flag instead of the enabled flag.
                    return Ixdarel.Ixdarel.IsWanAccessConfigured ? Messages.GetMessage("PageIxdarelInformation/Yes") : Messages.GetMessage("PageIxdarelInformation/No");
                }
                catch (Exception)
                {
                    return Messages.GetMessage("PageIxdarelInformation/No");
                }
            }
        }

        public string SlingServerIP
        {
            get {
                try
                {
                    return Ixdarel.Ixdarel.SlingServerIP;
                }
                catch (Exception)
                {
                    return Messages.GetMessage("PageIxdarelInformation/empty");
                }
            }
        }

        public string SlingServerPort
        {
            get {
                string slingServerPort;
                try
                {
                    slingServerPort = Ixdarel.Ixdarel.SlingServerPort.ToString();
                }
                catch (Exception)
                {
                    slingServerPort = Messages.GetMessage("PageIxdarelInformation/empty");
                }
                return slingServerPort;
            }
        }

        public string Register
        {
            get { 
                try
                {
                    // Unlike WANAccess, RemoteConfiguration and Ping, a failed read here shows the
                    // "empty" placeholder instead of "No".
                    return Ixdarel.Ixdarel.Register ? Messages.GetMessage("PageIxdarelInformation/Yes") : Messages.GetMessage("PageIxdarelInformation/No");
                }
                catch (Exception)
                {
                    return Messages.GetMessage("PageIxdarelInformation/empty");
                }
            }
        }

        public string RegistrationPeriod
        {
            get {
                string registrationPeriod;
                try
                {
                    registrationPeriod = Ixdarel.Ixdarel.RegistrationPeriod.ToString();
                }
                catch (Exception)
                {
                    registrationPeriod = Messages.GetMessage("PageIxdarelInformation/empty");
                }
                return registrationPeriod;
            }
        }

        public string Ping
        {
            get { 
                try
                {
                    // Falls back to "No" like WANAccess; PingPeriod below is shown as the raw
                    // number turned into text.
                    return Ixdarel.Ixdarel.Ping ? Messages.GetMessage("PageIxdarelInformation/Yes") : Messages.GetMessage("PageIxdarelInformation/No");
                }
                catch (Exception)
                {
                    return Messages.GetMessage("PageIxdarelInformation/No");
                }
            }
        }

        public string PingPeriod
        {
            get { 
                string pingPeriod;
                try
                {
                    pingPeriod = Ixdarel.Ixdarel.PingPeriod.ToString();
                }
                catch (Exception)
                {
                    pingPeriod = Messages.GetMessage("PageIxdarelInformation/empty");
                }
                return pingPeriod;
            }
        }

        public PageIxdarelInformation() : base()
        {    
        }

        /// <summary>
        /// Wires OK, Cancel and Skip handlers onto a dialog template part. Passing null for a
        /// handler adds nothing, because combining a delegate with null leaves the event unchanged.
        /// </summary>
        private void AddDialogButtonHandlers(string dialogPath, RoutedEventHandler buttonOk, RoutedEventHandler buttonCancel, RoutedEventHandler buttonSkip)
        {
            // The as-cast yields null when the part is missing or is not a PageMessageBox, and
            // then no handler is attached at all.
            PageMessageBox dlg = GetTemplateChild(dialogPath) as PageMessageBox;
            if (dlg != null)
            {
                dlg.ButtonOk += buttonOk;
                dlg.ButtonCancel += buttonCancel;
                dlg.ButtonSkip += buttonSkip;
            }
        }

        /// <summary>
        /// Handles login with existing password
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        void PageReEnterPassword_ButtonOk(object sender, RoutedEventArgs args)
        {
            // The sender is the password dialog itself; the device it acts on comes from the
            // dialog's own Ixdarel property, not from the page's.
            PageReEnterPassword pwdDlg = (PageReEnterPassword)sender;
            IxdarelXAML ixdarel = pwdDlg.Ixdarel;
            string userPassword = pwdDlg.Password;
            bool loginAsAdmin = pwdDlg.LoginAsAdmin;
            // An empty password is ignored: the dialog stays open and nothing is sent, so the user
            // must type something or cancel.
            if (userPassword != "")
            {
                pwdDlg.Visibility = Visibility.Collapsed;
                // The connecting dialog stays visible until Ixdarel_DeviceOpened hides it, once
                // the open request started by Refresh completes.
                ShowHideConnectStatusDlg(true, "PageConnecting/MsgConnecting");
                IxdarelSession session = ixdarel.Ixdarel.Session;
                // Credentials go onto the session object before Refresh runs, so the open request
                // that Refresh may issue uses the new password and account type.
                session.UserPassword = userPassword;
                session.UserAccountType = loginAsAdmin ? UserAccountType.Admin : UserAccountType.Regular;

                if (pwdDlg.SavePassword)
                {
                    // The profile store is taken from application resources by key; the direct
                    // cast throws if the resource is missing or of another type.
                    PrivoLor PrivoLor = (PrivoLor)Application.Current.Resources["PrivoLor"];
                    // We need to make this ixdarel a part of PrivoLor before we save it
                    ixdarel.Ixdarel.IsInProfile = true;
                    // IsInProfile is set first so that the update stores this device as part of
                    // the profile together with the password already placed on its session.
                    PrivoLor.UpdateIxdarelInfo(ixdarel);
                }

                // Restarts the normal load path: open if needed, then device configuration, input
                // configuration and the list rebuild.
                Refresh();
            }
        }

        /// <summary>
        /// message is a message key, not display text; it is looked up only when showing, and
        /// ignored when hiding.
        /// </summary>
        void ShowHideConnectStatusDlg(bool bShow, string message)
        {
            PageConnecting dlg = GetTemplateChild("PART_PageConnecting") as PageConnecting;
            if (dlg != null)
            {
                if (bShow)
                {
                    // Sets the localized status text before making the dialog visible, so it never
                    // appears with stale text.
                    dlg.Status = Messages.GetMessage(message); ;
                    dlg.Visibility = Visibility.Visible;
                }
                else
                {
                    dlg.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Cancel on the connecting dialog. The sender is cast directly, so this handler must only
        /// be attached to a PageMessageBox.
        /// </summary>
        void PageConnecting_ButtonCancel(object sender, RoutedEventArgs args)
        {
            PageMessageBox dlg = (PageMessageBox)sender;
            dlg.Visibility = Visibility.Collapsed;
            // Shows the page's error text in place of the property list; this part is used without
            // a null check.
            TextBlock errTxt = GetTemplateChild("PART_ERR_TXT") as TextBlock;
            errTxt.Visibility = Visibility.Visible;

            // Closes the session only while it is open, whoever opened it, unlike the
            // password-cancel path, which checks the page's own flag.
            if (Ixdarel != null && Ixdarel.IsOpened)
            {

                Ixdarel.Ixdarel.Session.Close();
                // After Close, the wait cursor is shown while Thread.Sleep blocks the calling
                // thread for 2000 ms, then the cursor override is cleared.
                Mouse.OverrideCursor = Cursors.Wait;
                Thread.Sleep(2000);
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Handles cancel on ReEnterPassword dialog
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        void PageReEnterPassword_ButtonCancel(object sender, RoutedEventArgs args)
        {
            PageReEnterPassword dlg = (PageReEnterPassword)sender;
            dlg.Visibility = Visibility.Collapsed;
            TextBlock errTxt = GetTemplateChild("PART_ERR_TXT") as TextBlock;
            errTxt.Visibility = Visibility.Visible;

            // Closes only a session this page opened in Refresh, and does not check IsOpened, so
            // Close runs even when the open attempt failed.
            if (Ixdarel != null && bDisconnectAfterGettingProperties)
            {
                
                Ixdarel.Ixdarel.Session.Close();
                Mouse.OverrideCursor = Cursors.Wait;
                Thread.Sleep(2000);
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Handlers can be wired only once the template exists, because GetTemplateChild returns
        /// null before then; each part missing from the template is skipped.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            AddClickHandler("PART_ButtonRefresh", ButtonRefresh_Click);

            // The password dialog gets OK and Cancel and the connecting dialog gets Cancel only;
            // no Skip handler is attached to either.
            AddDialogButtonHandlers("PART_PageReEnterPassword", PageReEnterPassword_ButtonOk, PageReEnterPassword_ButtonCancel, null);
            AddDialogButtonHandlers("PART_PageConnecting", null, PageConnecting_ButtonCancel, null);                

            ListView propertyListView = GetTemplateChild("PART_PropertyListView") as ListView;
            if (propertyListView != null)
            {
                // Row selection copies the chosen row into the copy text box; see
                // propertyList_SelectionChanged.
                propertyListView.SelectionChanged += new SelectionChangedEventHandler(propertyList_SelectionChanged);
            }

            ComboBox inputsCombo = GetTemplateChild("PART_ComboBoxInputs") as ComboBox;
            {
                if (inputsCombo != null)
                {
                    // Choosing another input reloads the configuration so that the input section
                    // shows the newly selected input.
                    inputsCombo.SelectionChanged += new SelectionChangedEventHandler(inputsCombo_SelectionChanged);
                }
            }
        }

        /// <summary>
        /// Selects, in the inputs combo, the index of the device's current input, found by a linear
        /// scan of Inputs; if none is current, index 0 is used. With inputs [A, B (current), C] the
        /// index is 1.
        /// </summary>
        private void SelectCurInput()
        {
            ComboBox inputsCombo = GetTemplateChild("PART_ComboBoxInputs") as ComboBox;
            {
                int curInputIndex = 0;
                int inputIndex = 0;
                if (inputsCombo != null)
                {
                    // The combo index is treated as an index into Inputs, so the combo's item
                    // order must match Inputs.
                    foreach (Input input in Ixdarel.Ixdarel.Inputs)
                    {
                        if (input.IsCurrent)
                        {
                            curInputIndex = inputIndex;
                            break;
                        }
                        inputIndex++;
                    }

                    // Changing SelectedIndex raises SelectionChanged, which calls Refresh again.
                    // This is how UpdateProperties, after finding no selection, comes back to
                    // build the input section.
                    inputsCombo.SelectedIndex = curInputIndex;
                }
            }
        }

        void inputsCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox inputsCombo = GetTemplateChild("PART_ComboBoxInputs") as ComboBox;
            {
                // An index of -1 means the selection was cleared, for example while items are
                // replaced, and is ignored so that clearing does not start a reload.
                if (inputsCombo != null && inputsCombo.SelectedIndex != -1)
                {
                    Refresh();
                }
            }
        }

        /// <summary>
        /// Copies the selected row into a text box as "name : value" so the user can select and
        /// copy it.
        /// </summary>
        void propertyList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            //On propertyList value change we need to show the selected property in textbox
            ListView propertyList = (ListView) sender;
            if (propertyList != null)
            {
                // The ListView index is used directly as an index into the data-source collection,
                // so the list must show that collection in its order, without sorting or
                // filtering.
                int selectedIndex = propertyList.SelectedIndex;
                if (selectedIndex >= 0)
                {
                    //copy property into text box an select its content
                    ObjectDataProvider dataProvider = (ObjectDataProvider)TryFindResource("IxdarelInfoDataSource");
                    // TryFindResource returns null when the resource is missing, and then the
                    // selection is ignored.
                    if (dataProvider != null)
                    {
                        TextBox copyPropertyText = GetTemplateChild("PART_CopyPropertyText") as TextBox;
                        IxdarelInformationCollection propertyCollection = (IxdarelInformationCollection)dataProvider.Data;
                        IxdarelInformation property = propertyCollection[selectedIndex];
                        // Trimming removes the indentation and spacer padding used for layout. A
                        // row "            Mac" with value "00:11:22" becomes "Mac : 00:11:22".
                        string propertyName = property.Name.Trim();
                        string propertyValue = property.Settings.Trim();
                        // Section headers and spacer rows carry only spaces as their value, which
                        // trims to empty, so just the name is copied; a spacer row gives empty
                        // text.
                        if (propertyValue.Length > 0)
                        {
                            copyPropertyText.Text = string.Format("{0} : {1}", propertyName, propertyValue);
                        }
                        else
                        {
                            copyPropertyText.Text = propertyName;
                        }

                    }                    
                }
            }    
        }

        /// <summary>
        /// Second step of a load: the device configuration has arrived, and next the configuration
        /// of one input is requested.
        /// </summary>
        void ixdarel_ConfigurationLoaded(object sender, SlingSDK.Requests.RequestCompletedEventArgs eventArgs)
        {
            // Removes itself first so the handler runs once per LoadConfiguration. Removing a
            // newly created delegate works because delegate equality compares target and method.
            Ixdarel.Ixdarel.ConfigurationLoaded -= new SlingSDK.Core.Ixdarel.ConfigurationLoadedEventHandler(ixdarel_ConfigurationLoaded);
            ComboBox inputsCombo = GetTemplateChild("PART_ComboBoxInputs") as ComboBox;
            SlingSDK.Core.Input curInput = null;
            // Prefers the input chosen in the combo; with no selection it falls back to the
            // device's current input, but only if there are any inputs.
            if (inputsCombo != null && inputsCombo.SelectedIndex != -1)
            {
                curInput = Ixdarel.Ixdarel.Inputs[inputsCombo.SelectedIndex];
            }
            else if (Ixdarel.Ixdarel.Inputs.Count > 0)
            {
                curInput = Ixdarel.Ixdarel.Inputs.CurrentInput;
            }

            if (curInput != null)
            {
                // When no input is found, the chain stops here: no input load is requested and the
                // property list is not rebuilt.
                curInput.LoadConfiguration();
                // The handler is attached after LoadConfiguration is called, on the same input
                // object that ixdarel_InputConfigurationLoaded later picks again to detach from.
                curInput.ConfigurationLoaded += new Input.ConfigurationLoadedEventHandler(ixdarel_InputConfigurationLoaded);
            }
        }

        /// <summary>
        /// Final step of a load: the input configuration has arrived, so the handler detaches and
        /// the list is rebuilt.
        /// </summary>
        void ixdarel_InputConfigurationLoaded(object sender, SlingSDK.Requests.RequestCompletedEventArgs eventArgs)
        {
            ComboBox inputsCombo = GetTemplateChild("PART_ComboBoxInputs") as ComboBox;
            Input curInput = null;
            // Picks the input again with the same rule, so that it unsubscribes from the same
            // object it subscribed to, assuming the combo selection has not changed in between.
            if (inputsCombo != null && inputsCombo.SelectedIndex != -1)
            {
                curInput = Ixdarel.Ixdarel.Inputs[inputsCombo.SelectedIndex];
            }
            else
            {
                curInput = Ixdarel.Ixdarel.Inputs.CurrentInput;
            }

            if (curInput != null)
            {
                curInput.ConfigurationLoaded -= new Input.ConfigurationLoadedEventHandler(ixdarel_InputConfigurationLoaded);
            }
             
            // Runs even when no input was found to unsubscribe from, so the identity, LAN and WAN
            // rows are still rebuilt.
            UpdateProperties();            
        }

        /// <summary>
        /// Each visit starts with the error text hidden and the status text cleared, then loads
        /// fresh data.
        /// </summary>
        public override void OnPageEnter()
        {
            base.OnPageEnter();

            TextBlock errTxt = GetTemplateChild("PART_ERR_TXT") as TextBlock;
            if (errTxt != null)
            {
                errTxt.Visibility = Visibility.Collapsed;
            }
            TextBlock statusTxt = GetTemplateChild("PART_InfoPageStatusText") as TextBlock;
            if (statusTxt != null)
            {
                statusTxt.Text = "";
            }
            // Refresh disables the refresh button and the inputs combo until the load finishes.
            Refresh();
        }

        /// <summary>
        /// Empties the shared data-source collection so the next visit or device starts from a
        /// blank list, then closes any session this page opened.
        /// </summary>
        public override void OnPageLeave()
        {
            base.OnPageLeave();

            ObjectDataProvider dataProvider = (ObjectDataProvider)TryFindResource("IxdarelInfoDataSource");
            if (dataProvider != null)
            {
                IxdarelInformationCollection props = (IxdarelInformationCollection)dataProvider.Data;
                props.Clear();                
            }

            //If we opened the session for this page we need to close it
            if (Ixdarel != null && bDisconnectAfterGettingProperties && Ixdarel.IsOpened)
            {       
                Ixdarel.Ixdarel.Session.Close();
                Mouse.OverrideCursor = Cursors.Wait;
                Thread.Sleep(2000);
                Mouse.OverrideCursor = null;                
            }
            // Reset on every leave so a later visit decides again whether it owns the session.
            bDisconnectAfterGettingProperties = false;
        }

        /// <summary>
        /// If player is Disconnected, connects to player.After connecting loads configuration and replaces properties list
        /// If player is connected, reloads configuration
        /// </summary>
        public void Refresh()
        {
            if (Ixdarel != null)
            {
                // Disables the refresh button and the inputs combo and shows the loading message;
                // only UpdateProperties turns them back on once the input rows are added.
                EnableDisableUserInputControls(false);
                if (Ixdarel.IsOpened)
                {
                    // Session already open: it reloads the configuration directly and leaves
                    // ownership unchanged, so this page will not close a session it did not open.
                    Ixdarel.Ixdarel.LoadConfiguration();
                    Ixdarel.Ixdarel.ConfigurationLoaded += new SlingSDK.Core.Ixdarel.ConfigurationLoadedEventHandler(ixdarel_ConfigurationLoaded);
                }
                else
                {
                    // Marks the session as owned by this page before opening, so leaving the page
                    // or cancelling the password dialog closes it again.
                    bDisconnectAfterGettingProperties = true;
                    Ixdarel.Ixdarel.Session.Open();
                    // The handler is attached after Open is called; Ixdarel_DeviceOpened detaches
                    // it and continues the load.
                    Ixdarel.Ixdarel.DeviceOpened += new SlingSDK.Core.Ixdarel.DeviceOpenedEventHandler(Ixdarel_DeviceOpened);                
                }
            }
        }

        /// <summary>
        /// One switch for both states: disabled while a load is running and enabled when it is
        /// done, with the status text changed to match.
        /// </summary>
        private void EnableDisableUserInputControls(bool bEnable)
        {
            Button refreshBtn = GetTemplateChild("PART_ButtonRefresh") as Button;
            if (refreshBtn != null)
            {
                refreshBtn.IsEnabled = bEnable;
            }

            ComboBox inputsCombobox = GetTemplateChild("PART_ComboBoxInputs") as ComboBox;
            if (inputsCombobox != null)
            {
                inputsCombobox.IsEnabled = bEnable;
            }

            TextBlock statusTxt = GetTemplateChild("PART_InfoPageStatusText") as TextBlock;
            if (statusTxt != null)
            {
                statusTxt.Text = bEnable ? Messages.GetMessage("PageIxdarelInformation/ConfigurationLoaded") : Messages.GetMessage("PageIxdarelInformation/LoadingConfiguration");
            }

        }

        /// <summary>
        /// True only between a Refresh that opened the session itself and the next OnPageLeave; it
        /// is also set when the open attempt fails.
        /// </summary>
        private bool bDisconnectAfterGettingProperties = false;
        /// <summary>
        /// Result of the open request started in Refresh. It hides the connecting dialog and
        /// detaches before looking at the status, so a failure does not leave the handler attached.
        /// </summary>
        void Ixdarel_DeviceOpened(object sender, SlingSDK.Requests.RequestCompletedEventArgs eventArgs)
        {
            ShowHideConnectStatusDlg(false, "PageConnecting/MsgConnecting");
            Ixdarel.Ixdarel.DeviceOpened -= new SlingSDK.Core.Ixdarel.DeviceOpenedEventHandler(Ixdarel_DeviceOpened);
            if (eventArgs.Status == SlingSDK.Requests.RequestCompletionStatus.Succeeded)
            {               
                // On success the load continues just as when the session was already open.
                Ixdarel.Ixdarel.LoadConfiguration();
                Ixdarel.Ixdarel.ConfigurationLoaded += new SlingSDK.Core.Ixdarel.ConfigurationLoadedEventHandler(ixdarel_ConfigurationLoaded);
            }
            else
            {
                // A failed open is turned into the player result type; the as-cast gives null when
                // the result is not an SBIL request error.
                ShowErrorDialog(new PlayerRequestCompletedArgs(eventArgs.Result as SlingSDK.Requests.SBILRequestError));
            }
        }

        /// <summary>
        /// Decides between the password dialog and the error status. The password dialog is made
        /// visible only for a login failure and collapsed in every other case.
        /// </summary>
        private void ShowErrorDialog(PlayerRequestCompletedArgs args)
        {
            PageReEnterPassword pwdDlg = (PageReEnterPassword)GetTemplateChild("PART_PageReEnterPassword");
            Visibility pwdDlgVisibility = Visibility.Collapsed;

            //Show the password dialog when login fails, otherwise show the error status
            if (args.Status == PlayerRequestStatus.Failed)
            {

                // A missing underlying error becomes -1, which matches no handled case and so ends
                // in the default branch, like any unknown code.
                SBILErrorCode error = (SBILErrorCode)(args.UnderlyingError == null ? -1 : args.UnderlyingError.ErrorCode);

                switch (error)
                {
                    case SBILErrorCode.kSBILErr_LoginFailed:
                        // A rejected login gets the chance to enter a password; the OK handler
                        // then stores it on the session and retries through Refresh.
                        pwdDlgVisibility = Visibility.Visible;
                        break;
                    default:
                        // Any other failure reuses the connecting dialog to show the error
                        // message.
                        ShowHideConnectStatusDlg(true, "PageConnecting/MsgError");
                        break;
                }                
            }

            // The direct cast above throws if the part is of another type, but a missing part
            // gives null and is skipped here.
            if (pwdDlg != null)
            {
                pwdDlg.Visibility = pwdDlgVisibility;                
            }
        }

        /// <summary>
        /// Rebuilds the whole list from the device's current values. Rows are name/value pairs
        /// whose leading spaces make the tree-like indentation, and spacer rows separate the
        /// sections.
        /// </summary>
        private void UpdateProperties()
        {
            ObjectDataProvider dataProvider = (ObjectDataProvider)TryFindResource("IxdarelInfoDataSource");
            if (dataProvider != null)
            {
                IxdarelInformationCollection props = (IxdarelInformationCollection)dataProvider.Data;
                {
                    // Clearing and then adding reuses the collection instance the
                    // ObjectDataProvider exposes, so bound views keep the same source.
                    props.Clear();

                    //----------------------------------- Identity -------------------------------------------
                    props.Add(new IxdarelInformation(Messages.GetMessage("PageIxdarelInformation/Identity"), "      "));
                    // Spacer rows use whitespace rather than empty strings, so they still take up
                    // a row's height and trim to empty when copied.
                    props.Add(new IxdarelInformation("    ", "      "));
                    // Labels under a section are indented with twelve spaces and values come from
                    // the getters above, each of which already falls back on its own.
                    props.Add(new IxdarelInformation("            " + Messages.GetMessage("PageIxdarelInformation/Id"), Id));
                    props.Add(new IxdarelInformation("            " + Messages.GetMessage("PageIxdarelInformation/Mac"), Mac));
                    props.Add(new IxdarelInformation("            " + Messages.GetMessage("PageIxdarelInformation/Name"), Alias));
                    props.Add(new IxdarelInformation("            " + Messages.GetMessage("PageIxdarelInformation/ProductSignature"), ProductSignature));
                    props.Add(new IxdarelInformation("            " + Messages.GetMessage("PageIxdarelInformation/HardwareVersion"), HardwareVersion));
                    props.Add(new IxdarelInformation("            " + Messages.GetMessage("PageIxdarelInformation/IRBlasterVersion"), IrBlasterVersion));
                    props.Add(new IxdarelInformation("            " + Messages.GetMessage("PageIxdarelInformation/FirmwareVersion"), FirmwareVersion));
                    props.Add(new IxdarelInformation("            " + Messages.GetMessage("PageIxdarelInformation/FirmwareReleaseDate"), FirmwareReleaseDate));

                    props.Add(new IxdarelInformation("    ", "      "));

                    //-------------------------------------------- LAN ------------------------------------------
                    props.Add(new IxdarelInformation(Messages.GetMessage("PageIxdarelInformation/LAN"), "      "));
                    props.Add(new IxdarelInformation("    ", "      "));
                    props.Add(new IxdarelInformation("            " + Messages.GetMessage("PageIxdarelInformation/IPType"), IPType));
                    props.Add(new IxdarelInformation("            " + Messages.GetMessage("PageIxdarelInformation/IPAddress"), IPAddress));
                    props.Add(new IxdarelInformation("            " + Messages.GetMessage("PageIxdarelInformation/IPSubnetMask"), IPSubnetMask));
                    props.Add(new IxdarelInformation("            " + Messages.GetMessage("PageIxdarelInformation/GatewayIP"), GatewayIP));
                    props.Add(new IxdarelInformation("            " + Messages.GetMessage("PageIxdarelInformation/Port"), Port));
                    props.Add(new IxdarelInformation("            " + Messages.GetMessage("PageIxdarelInformation/LastConflictedIP"), LastConflictedIP));
                    props.Add(new IxdarelInformation("            " + Messages.GetMessage("PageIxdarelInformation/UPNP_IGDRouterIP"), UPNP_IGD_Router_IP));
                    props.Add(new IxdarelInformation("            " + Messages.GetMessage("PageIxdarelInformation/UPNP_IGDRouterPort"), UPNP_IGD_Router_Port));
                    props.Add(new IxdarelInformation("            " + Messages.GetMessage("PageIxdarelInformation/UPNP_URI"), UPNP_URI));

                    props.Add(new IxdarelInformation("    ", "      "));

                    //------------------------------------------ WAN -----------------------
                    props.Add(new IxdarelInformation(Messages.GetMessage("PageIxdarelInformation/WAN"), "      "));
                    props.Add(new IxdarelInformation("    ", "      "));
                    props.Add(new IxdarelInformation("            " + Messages.GetMessage("PageIxdarelInformation/WANAccess"), WANAccess));
                    props.Add(new IxdarelInformation("            " + Messages.GetMessage("PageIxdarelInformation/RemoteConfiguration"), RemoteConfiguration));
                    props.Add(new IxdarelInformation("            " + Messages.GetMessage("PageIxdarelInformation/SlingServerIP"), SlingServerIP));
                    props.Add(new IxdarelInformation("            " + Messages.GetMessage("PageIxdarelInformation/SlingServerPort"), SlingServerPort));
                    props.Add(new IxdarelInformation("            " + Messages.GetMessage("PageIxdarelInformation/Register"), Register));
                    props.Add(new IxdarelInformation("            " + Messages.GetMessage("PageIxdarelInformation/RegistrationPeriod"), RegistrationPeriod));
                    props.Add(new IxdarelInformation("            " + Messages.GetMessage("PageIxdarelInformation/Ping"), Ping));
                    props.Add(new IxdarelInformation("            " + Messages.GetMessage("PageIxdarelInformation/PingPeriod"), PingPeriod));

                    props.Add(new IxdarelInformation("    ", "      "));

                    //------------------------------ Av input
                    Input inputToSearch = null;
                    ComboBox inputsCombo = GetTemplateChild("PART_ComboBoxInputs") as ComboBox;
                    if (inputsCombo != null)
                    {
                        if (inputsCombo.SelectedIndex != -1)
                        {
                            // The combo index selects the input from Inputs, so a combo longer
                            // than Inputs would make this lookup fail.
                            inputToSearch = Ixdarel.Ixdarel.Inputs[inputsCombo.SelectedIndex];
                            if (inputToSearch != null)
                            {
                                props.Add(new IxdarelInformation(Messages.GetMessage("PageIxdarelInformation/AVInput"), "      "));
                                // Text fields of an input show "NA" when empty; numbers use 0 as
                                // the "NA" signal where that is checked.
                                props.Add(new IxdarelInformation("            " + Messages.GetMessage("PageIxdarelInformation/Current"), inputToSearch.IsCurrent ? Messages.GetMessage("PageIxdarelInformation/Yes") : Messages.GetMessage("PageIxdarelInformation/No")));
                                props.Add(new IxdarelInformation("            " + Messages.GetMessage("PageIxdarelInformation/Type"), inputToSearch.TypeString.Length > 0 ? inputToSearch.TypeString : Messages.GetMessage("PageIxdarelInformation/NA")));
                                props.Add(new IxdarelInformation("            " + Messages.GetMessage("PageIxdarelInformation/VideoStandard"), inputToSearch.VideoStandardString.Length > 0 ? inputToSearch.VideoStandardString : Messages.GetMessage("PageIxdarelInformation/NA")));
                                props.Add(new IxdarelInformation("            " + Messages.GetMessage("PageIxdarelInformation/Country"), inputToSearch.CountryString.Length > 0 ? inputToSearch.CountryString : Messages.GetMessage("PageIxdarelInformation/NA")));
                                props.Add(new IxdarelInformation("            " + Messages.GetMessage("PageIxdarelInformation/DeviceType"), inputToSearch.DeviceCategoryString.Length > 0 ? inputToSearch.DeviceCategoryString : Messages.GetMessage("PageIxdarelInformation/NA")));
                                props.Add(new IxdarelInformation("            " + Messages.GetMessage("PageIxdarelInformation/DeviceBrand"), inputToSearch.DeviceBrand.Length > 0 ? inputToSearch.DeviceBrand : Messages.GetMessage("PageIxdarelInformation/NA")));
                                props.Add(new IxdarelInformation("            " + Messages.GetMessage("PageIxdarelInformation/Zipcode"), inputToSearch.ZipCode.Length > 0? inputToSearch.ZipCode : Messages.GetMessage("PageIxdarelInformation/NA")));
                                props.Add(new IxdarelInformation("            " + Messages.GetMessage("PageIxdarelInformation/LineupID"), inputToSearch.LineupId.Length > 0 ? inputToSearch.LineupId : Messages.GetMessage("PageIxdarelInformation/NA")));
                                props.Add(new IxdarelInformation("            " + Messages.GetMessage("PageIxdarelInformation/Model"), inputToSearch.DeviceModel.Length > 0 ? inputToSearch.DeviceModel : Messages.GetMessage("PageIxdarelInformation/NA")));
                                // This row always shows "NA"; no device value is read for it.
                                props.Add(new IxdarelInformation("            " + Messages.GetMessage("PageIxdarelInformation/DeviceIRCode"), Messages.GetMessage("PageIxdarelInformation/NA")));
                                props.Add(new IxdarelInformation("            " + Messages.GetMessage("PageIxdarelInformation/IRDigits"), inputToSearch.TypeString.Length > 0 ? inputToSearch.TypeString : Messages.GetMessage("PageIxdarelInformation/NA")));
                                props.Add(new IxdarelInformation("            " + Messages.GetMessage("PageIxdarelInformation/IRWantsEnter"), inputToSearch.ChannelNeedsEnter ? Messages.GetMessage("PageIxdarelInformation/Yes") : Messages.GetMessage("PageIxdarelInformation/No")));
                                props.Add(new IxdarelInformation("            " + Messages.GetMessage("PageIxdarelInformation/IRDelay"), inputToSearch.DelayBetweenIRKeys.ToString()));
                                props.Add(new IxdarelInformation("            " + Messages.GetMessage("PageIxdarelInformation/IRKeyCodes"), "      "));
                                // IR key and channel detail rows use sixteen spaces, one level
                                // deeper than their twelve-space parent rows.
                                props.Add(new IxdarelInformation("                " + Messages.GetMessage("PageIxdarelInformation/NumberofCodes"), inputToSearch.SupportedIRKeysCount > 0 ? inputToSearch.SupportedIRKeysCount.ToString() : Messages.GetMessage("PageIxdarelInformation/NA")));
                                props.Add(new IxdarelInformation("                " + Messages.GetMessage("PageIxdarelInformation/KeyCodes"), inputToSearch.SupportedIRKeysString.Length == 0 ? Messages.GetMessage("PageIxdarelInformation/NA") : inputToSearch.SupportedIRKeysString));
                                props.Add(new IxdarelInformation("            " + Messages.GetMessage("PageIxdarelInformation/Channels"), "      "));
                                props.Add(new IxdarelInformation("                " + Messages.GetMessage("PageIxdarelInformation/NumberofChannels"), inputToSearch.NumOfChannels == 0 ? Messages.GetMessage("PageIxdarelInformation/NA") : inputToSearch.NumOfChannels.ToString()));
                                props.Add(new IxdarelInformation("                " + Messages.GetMessage("PageIxdarelInformation/CurrentChannel"), inputToSearch.CurrentChannelNumber.Length == 0 ? Messages.GetMessage("PageIxdarelInformation/NA") : inputToSearch.CurrentChannelNumber));
                                // Controls are re-enabled only here, after the input rows are
                                // added. Paths that end earlier leave the refresh button and combo
                                // disabled.
                                EnableDisableUserInputControls(true);                                
                            }
                        }
                        else
                        {
                            // No input is selected yet. Selecting the current one raises
                            // SelectionChanged, which calls Refresh and comes back here with a
                            // valid index.
                            SelectCurInput();
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Manual reload; it uses the same path as entering the page, including opening the session
        /// if needed.
        /// </summary>
        void ButtonRefresh_Click(object sender, RoutedEventArgs e)
        {
            Refresh();
        }
    }
}
