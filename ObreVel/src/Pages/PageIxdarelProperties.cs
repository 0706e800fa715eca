/*
 * The page that adds a device to the member's devices (as part PART_PageAddIxdarel) or edits the
 * device picked in the directory (as PART_PageEditIxdarelProperties): its name (PART_TextBoxAlias),
 * the account it logs in with (PART_CheckBoxLoginAsAdministrator) and the password
 * (PART_PasswordBoxPassword, kept in the account with PART_CheckBoxSavePassword), its finder id
 * (PART_TextBoxFinderID, given only when adding) and its direct connection
 * (PART_CheckBoxDirectConnection, PART_TextBoxIPAddress, PART_TextBoxPort). OK applies them
 * (IxdarelProperties) to the device, which becomes the picked one, and leaves through Exit; a
 * device to add must be in the directory, else Error says so. PART_ButtonConfigure opens the
 * setup wizard for the device.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using ObreVel.Core;
using ObreVel.Utilities;

namespace ObreVel.Pages
{
    public class PageIxdarelProperties : PageMessageBox
    {
        /// <summary>
        /// Registered without metadata, so Error reads null until ShowProperties sets it to an
        /// empty string; the template can bind to it to show the message that OK sets.
        /// </summary>
        public static DependencyProperty ErrorProperty = DependencyProperty.Register("Error", typeof(string), typeof(PageIxdarelProperties));

        public PageIxdarelProperties()
        {
            // OK and Cancel are wired in the constructor, so they take effect before any template
            // is applied.
            ButtonOk += new RoutedEventHandler(PageIxdarelProperties_ButtonOk);
            ButtonCancel += new RoutedEventHandler(PageIxdarelProperties_ButtonCancel);
        }

        public string Error
        {
            get { return (string)GetValue(ErrorProperty); }
            set { SetValue(ErrorProperty, value); }
        }

        private bool IsAdding
        {
            // Compares the element's Name with the add part's name; any other name, including the
            // edit part, means the page edits the directory's picked device.
            get { return Name == XamlPartNames.PART_PageAddIxdarel; }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            AddClickHandler("PART_ButtonConfigure", ButtonConfigure_Click);
            // The fields are filled here and again on each entry, so unsaved edits left by Cancel
            // are dropped and a newly picked device is shown.
            ShowProperties();
        }

        public override void OnPageEnter()
        {
            base.OnPageEnter();

            ShowProperties();
        }

        private void ShowProperties()
        {
            SlingDirectoryXAML ixdarelDirectory = (SlingDirectoryXAML)Application.Current.Resources["IxdarelDirectory"];
            // When adding, no device is read, so the form starts blank apart from the SavePassword
            // default below.
            IxdarelXAML ixdarel = IsAdding ? null : ixdarelDirectory.SelectIxdarel;

            IxdarelProperties properties = new IxdarelProperties();
            // A blank form defaults to keeping the password; when editing, Read replaces the whole
            // object, so this default does not apply then.
            properties.SavePassword = true;
            if (ixdarel != null)
            {
                properties = IxdarelProperties.Read(ixdarel);
            }

            // Clears a message left over from an earlier OK.
            Error = "";
            SetTextToTextBox("PART_TextBoxAlias", properties.Alias);
            SetCheckBox("PART_CheckBoxLoginAsAdministrator", properties.LoginAsAdministrator);
            SetCheckBox("PART_CheckBoxSavePassword", properties.SavePassword);
            SetTextToPasswordBox("PART_PasswordBoxPassword", properties.Password);
            SetTextToTextBox("PART_TextBoxFinderID", properties.FinderID);
            SetTextToTextBox("PART_TextBoxIPAddress", properties.IPAddress);
            // A port of 0 or less is shown as an empty box, and OK reads an empty box back as 0,
            // so "no port" round-trips: Port 0 gives "", which gives port 0 again.
            SetTextToTextBox("PART_TextBoxPort", properties.Port > 0 ? properties.Port.ToString() : "");
            SetCheckBox("PART_CheckBoxDirectConnection", properties.DirectConnection);
            // The finder id can be typed only when adding; when editing, it is shown read-only.
            EnableElement("PART_TextBoxFinderID", IsAdding);
        }

        private void PageIxdarelProperties_ButtonOk(object sender, RoutedEventArgs e)
        {
            IxdarelProperties properties = new IxdarelProperties();
            int port = 0;
            string portText = GetTextBoxText("PART_TextBoxPort").Trim();
            // Empty text skips the check and keeps port 0; "8080" parses and passes; "0", "70000"
            // or "abc" set Error and return before anything is read or applied.
            if (portText.Length > 0 && (!int.TryParse(portText, out port) || port < 1 || port > 65535))
            {
                Error = Messages.GetMessage("PageIxdarelInformation/Invalid_Port");
                return;
            }

            // Alias and password are taken as typed, while the finder id and address are trimmed.
            properties.Alias = GetTextBoxText("PART_TextBoxAlias");
            properties.LoginAsAdministrator = GetCheckBox("PART_CheckBoxLoginAsAdministrator");
            properties.SavePassword = GetCheckBox("PART_CheckBoxSavePassword");
            properties.Password = GetPasswordBoxText("PART_PasswordBoxPassword");
            properties.FinderID = GetTextBoxText("PART_TextBoxFinderID").Trim();
            properties.IPAddress = GetTextBoxText("PART_TextBoxIPAddress").Trim();
            properties.Port = port;
            properties.DirectConnection = GetCheckBox("PART_CheckBoxDirectConnection");

            SlingDirectoryXAML ixdarelDirectory = (SlingDirectoryXAML)Application.Current.Resources["IxdarelDirectory"];
            // When adding, Find looks the device up in the directory from the entered properties;
            // when editing, the picked device is used as is.
            IxdarelXAML ixdarel = IsAdding ? properties.Find(ixdarelDirectory) : ixdarelDirectory.SelectIxdarel;
            if (ixdarel == null)
            {
                // The page stays open with this message; nothing has been applied at this point.
                Error = "No device with this finder ID or address was found.";
                return;
            }

            // Apply gets the PrivoLor resource along with the device.
            properties.Apply(ixdarel, (PrivoLor)Application.Current.Resources["PrivoLor"]);
            // Making this device the pick means the directory page, which reads SelectIxdarel on
            // entry, shows it selected.
            ixdarelDirectory.SelectIxdarel = ixdarel;
            // Exit is raised only after a successful apply; on either error above the page stays
            // open.
            OnExit();
        }

        private void PageIxdarelProperties_ButtonCancel(object sender, RoutedEventArgs e)
        {
            OnExit();
        }

        private void ButtonConfigure_Click(object sender, RoutedEventArgs e)
        {
            OnNavigationButtonClick("PART_PageSetupWizard");
        }

        private bool GetCheckBox(string elementName)
        {
            ToggleButton checkBox = GetTemplateChild(elementName) as ToggleButton;
            // IsChecked is a nullable bool, and only true counts, so an indeterminate box or a
            // missing part reads as false.
            return checkBox != null && checkBox.IsChecked == true;
        }

        private void SetCheckBox(string elementName, bool isChecked)
        {
            ToggleButton checkBox = GetTemplateChild(elementName) as ToggleButton;
            if (checkBox != null)
            {
                // A missing part is skipped, so a template may leave out any of these check boxes.
                checkBox.IsChecked = isChecked;
            }
        }
    }
}
