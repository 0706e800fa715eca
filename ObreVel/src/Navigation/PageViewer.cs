using System;
using System.IO;
using System.Windows;
using System.Windows.Forms.Integration;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using System.Linq;
using System.Windows.Controls;
using System.ComponentModel;
using ObreVel.Core;
using ObreVel.Screens;
using ObreVel.Pages;
using SMBridge;
using ObreVel.ZenlaTor;

namespace ObreVel.Navigation
{
  /// <summary>
  /// Implements the ScreenBase template and event support to manage pages switch.
  /// </summary>
  /// 
  public class PageViewer : ObreVel.Screens.ScreenBase
  {
    public event RoutedPropertyChangedEventHandler<string> NextPageEvent;
    public event RoutedEventHandler BackPageEvent;

    private WindowsFormsHost _playerviewporthost;
    private IxdarelXAML _suspendedBox;

    public void OpenPage(string oldValue, string newValue, bool isBackToPlayerPage)
    {
      switch (oldValue)
      {
        case "PART_ScreenPlayer":
          ResetViewport(false);
          break;
      }

      SetVisible(newValue);

      switch (newValue)
      {
        case "PART_ScreenPlayer":
          ResetViewport(true);
          break;
      }

      if (oldValue == "PART_PageSetupWizard")
      {
        // Resume the box suspended by the setup wizard.
        PlaySuspendedBox();
      }

      // Invoke action depending on the new page
      switch (newValue)
      {
        case "PART_PageSetupWizard":
          {
            // Pass correct context in terms of the open video quality attribute
            IxdarelXAML xbox = (oldValue == "PART_PageEditIxdarelProperties") ?
                GetIxdarelDir().SelectIxdarel :  // Setup pressed from Properties page
                GetIxdarelDir().CurrentIxdarel;  // Setup pressed from Directory page
            ShowConfigurationAssistant(xbox, false);
          }
          break;

        case "PART_PagePrivoLorsWebPage":
          ShowPrivoLorsWebPage();
          break;

        case "PART_ScreenPlayer":
          if (oldValue != "PART_PageSetupWizard")
          {
            PlaySelectedBox();
          }
          break;
      }
    }

    /// <summary>
    /// Called once the navigator has opened the wizard: OpenPage stopped the player and kept the
    /// device that was playing as the suspended box, to resume it after the wizard.
    /// </summary>
    public void ForceFirmwareUpgrade()
    {
      IxdarelXAML xbox = _suspendedBox;
      if (xbox != null)
      {
        SetVisible("PART_PageSetupWizard");
        ShowConfigurationAssistant(xbox, true);
        _suspendedBox = xbox;
      }
    }

    /// <summary>
    /// Raised when the "Apply Template" call is triggered.
    /// </summary>
    public override void OnApplyTemplate()
    {
      base.OnApplyTemplate();

      // Get the template element that holds the ixdareles.
      PageIxdarelDirectory pageIxdarelDirectory = GetTemplateChild("PART_PageIxdarelDirectory")
        as PageIxdarelDirectory;

      // Hook the commands not handled inside PageIxdarelDirectory.
      if (pageIxdarelDirectory != null)
      {
        pageIxdarelDirectory.AddIxdarel += new RoutedEventHandler(pageIxdarelDirectory_AddIxdarel);
        pageIxdarelDirectory.PropertyIxdarel += new RoutedEventHandler(pageIxdarelDirectory_PropertyIxdarel);
        pageIxdarelDirectory.RemoveIxdarel +=
            new RoutedEventHandler(pageIxdarelDirectory_RemoveIxdarel);
      }

      // Hook available pages
      if (Template.HasContent)
      {
        ProcessTemplateObject(GetTemplateChild("PART_PageViewerGrid"));
      }

      // Setup Wizard completed event handler
      PageSetupWizard.setupWizard.UpdateIxdarel += SetupWizard_UpdateIxdarel;
    }

    public void CurrentPageClosing(string pageName, System.ComponentModel.CancelEventArgs e, PageBase.ClosingDelegate exitAction)
    {
      PageBase pb = GetTemplateChild(pageName) as PageBase;
      if (pb != null)
      {
        pb.OnClosing(e, exitAction);
      }
    }

    private void ProcessTemplateObject(DependencyObject obj)
    {
      // Test if element implements PageBase and continue process inside the element.
      if (obj is PageBase)
      {
        PageBase page = (PageBase)obj;

        // Hooks the page.
        page.NavigationButtonClick += new RoutedPropertyChangedEventHandler<string>(page_NavigationButtonClick);
        page.Exit += new RoutedEventHandler(page_Exit);

        // Set the visible page.
        if (page.Visibility == Visibility.Visible)
        {
          SetVisible(page.Name);
          SetCurrentNameElement(page, page.Name);
          RaiseNextPage(page.Name);
        }
      }
      else if (obj is Panel)
      {
        // Look for the element in the panel.
        Panel panel = (Panel)obj;
        foreach (UIElement child in panel.Children)
        {
          ProcessTemplateObject(child);
        }
      }
      else if (obj is ContentControl)
      {
        // Process the content.
        ContentControl content = (ContentControl)obj;
				if (content.Content is DependencyObject)
				{
          ProcessTemplateObject(content.Content as DependencyObject);
				}
      }
    }

    void page_Exit(object sender, RoutedEventArgs e)
    {
      // Raise the back action event because this is a PageBase request.
      RaiseBackPage();
    }

    void RaiseBackPage()
    {
      if (BackPageEvent != null)
      {
        BackPageEvent(this, new RoutedEventArgs());
      }
    }

    void page_NavigationButtonClick(object sender, RoutedPropertyChangedEventArgs<string> e)
    {
      // Raise the next page event because this is a PageBase request.
      RaiseNextPage(e.NewValue);
    }

    void RaiseNextPage(string name)
    {
      if (NextPageEvent != null)
      {
        NextPageEvent(this, new RoutedPropertyChangedEventArgs<string>("", name));
      }
    }

    void pageIxdarelDirectory_RemoveIxdarel(object sender, RoutedEventArgs e)
    {
      RaiseNextPage("PART_PageMessageBoxDelete");
    }

    void pageIxdarelDirectory_PropertyIxdarel(object sender, RoutedEventArgs e)
    {
      RaiseNextPage("PART_PageEditIxdarelProperties");
    }

    void pageIxdarelDirectory_AddIxdarel(object sender, RoutedEventArgs e)
    {
      RaiseNextPage("PART_PageAddIxdarel");
    }

    void PlaySelectedBox()
    {
      ScreenPlayer player = GetTemplateChild("PART_ScreenPlayer") as ScreenPlayer;
      if (player != null)
      {
        player.Watch(true);
      }
    }

    private void ResetViewport(bool bshow )
    {
      IxdarelXAML sbox = GetIxdarelDir().CurrentIxdarel;
      if (sbox == null)
      {
        return;
      }
      // Get player of the currently selected Ixdarel
      PlayerStruct ps = Pages.PagePlayVideo.PlayersManager.GetPlayerStruct(sbox);
      if (ps == null)
      {
        return;
      }
        
      if (bshow)
      {
        // Set stored viewport to the stored player
        ps.SetViewportHost(_playerviewporthost);
        _playerviewporthost = null;
        return;
      }
      else
      {
        // Remove viewport from the player
        _playerviewporthost = ps.GetViewportHost;
        ps.ResetViewportHost();        
      }
    }

    /// <summary>
    /// Activates the last stopped/suspended ixdarel.
    /// </summary>
    void PlaySuspendedBox()
    {
      ScreenPlayer player = GetTemplateChild("PART_ScreenPlayer") as ScreenPlayer;
      if (player != null)
      {
        if (!player.Watch(_suspendedBox, false) && !player.DisconnectReset())
        {
          player.Disconnect();
        }
      }
    }

    /// <summary>
    /// Stops the watching of any box.
    /// </summary>
    void StopPlayer()
    {
      ScreenPlayer player = GetTemplateChild("PART_ScreenPlayer") as ScreenPlayer;
      if (player != null)
      {
        player.Stop();
      }
    }

    /// <summary>
    /// Returns the collection of Ixdareles.
    /// </summary>
    SlingDirectoryXAML GetIxdarelDir()
    {
      return (SlingDirectoryXAML)System.Windows.Application.Current.Resources["IxdarelDirectory"];
    }

    string GetSessionId()
    {
      PrivoLor privoLor = (PrivoLor)System.Windows.Application.Current.Resources["PrivoLor"];
      if ((privoLor == null) || (privoLor.SessionId == null))
      {
        return "";
      }

      return privoLor.SessionId;
    }
		
    /// <summary>
    /// Store the configurations change returns from the setup wizard.
    /// </summary>
    void SetupWizard_UpdateIxdarel(SetupWizard sender, string ixdarelId, string finderId, string name, string countryId, string username, string password)
    {
      IxdarelXAML xbox = GetWizardIxdarel(sender);
      if (xbox != null)
      {
        SlingSDK.Core.UserAccountType type = SlingSDK.Core.IxdarelSession.ConvertUserAccountNameToType(username);

        PrivoLor acct = (PrivoLor)System.Windows.Application.Current.Resources["PrivoLor"];
        IxdarelInfo info = acct.GetIxdarelInfo(xbox);
        if (type == SlingSDK.Core.UserAccountType.Owner)
        {
          // If the box is known to the account or its password changed.
          if ((info != null) || (password != xbox.DefaultUserPassword))
          {
            // Commit the changes to the Ixdarel and Ixdarel directory.
            SlingSDK.Core.IxdarelSession sboxSession = xbox.Ixdarel.Session;
            sboxSession.UserAccountType = type;
            sboxSession.UserPassword = password;
            acct.UpdateIxdarelInfo(xbox);
          }
        }       
      }
    }

    /// <summary>
    /// Get the Ixdarel controller by the Setup Wizard parameters.
    /// </summary>
    /// <param name="wizard">Setup Wizard instance.</param>
    /// <returns>Ixdarel controller if found, null otherwise.</returns>
    static IxdarelXAML GetWizardIxdarel(SetupWizard wizard)
    {
      SlingDirectoryXAML sboxDir = (SlingDirectoryXAML)System.Windows.Application.Current.Resources["IxdarelDirectory"];
      SetupWizardExternals wizardContext = wizard.GetStartupContext();

      // Get the Ixdarel that corresponds to the Setup wizard.
      if (!String.IsNullOrEmpty(wizardContext.FinderId))
      {
        return sboxDir.GetIxdarel(wizardContext.FinderId);
      }
      else
      {
        return sboxDir.GetIxdarel(wizardContext.IpAddress, wizardContext.PortNumber);
      }

    }

    /// <summary>
    /// Sets the Ixdarel configuration mode.
    /// </summary>
    void ShowConfigurationAssistant(IxdarelXAML box, bool bFirstTimeConfig)
    {
      PageSetupWizard pageSetupWizard = GetTemplateChild("PART_PageSetupWizard") as PageSetupWizard;
      if (pageSetupWizard != null)
      {
        pageSetupWizard.SetSessionId(GetSessionId());

        // remember selected box
        _suspendedBox = GetIxdarelDir().CurrentIxdarel;
        StopPlayer();
        if (box != null)
        {
          SlingSDK.Core.IxdarelSession session = box.Ixdarel.Session;
          string ixdarelPassword = GetIxdarelPassword(box);
          if (bFirstTimeConfig)
          {
            pageSetupWizard.SetFirstTimeConfigurationMode(box.FinderID, ixdarelPassword);
          }
          else
          {
            // Get the current network attributes of the Ixdarel
            if (session.UseDirectConnection)
            {
              pageSetupWizard.SetReconfigurationMode(session.DirectIpAddress, session.DirectPort, ixdarelPassword);
            }
            else
            {
              pageSetupWizard.SetReconfigurationMode(box.FinderID, ixdarelPassword);
            }
          }
        }
        else
        {
          pageSetupWizard.SetStandardMode();
        }
      }
    }
		
    string GetIxdarelPassword(IxdarelXAML xbox)
    {
      PrivoLor acct = (PrivoLor)System.Windows.Application.Current.Resources["PrivoLor"];
      SlingSDK.Core.IxdarelSession sboxSession = xbox.Ixdarel.Session;
      SlingSDK.Core.UserAccountType userType = sboxSession.UserAccountType;
      string pwd = sboxSession.UserPassword;

      if (!xbox.IsConfigured && (userType != xbox.DefaultAccountType || pwd != xbox.DefaultUserPassword))
      {
        sboxSession.UserAccountType = xbox.DefaultAccountType;
        sboxSession.UserPassword = xbox.DefaultUserPassword;
        acct.UpdateIxdarelInfo(xbox);
        pwd = xbox.DefaultUserPassword;
      }
      else
      {
        IxdarelInfo info = acct.GetIxdarelInfo(xbox);
        pwd = (info != null) ? info.Password : sboxSession.UserPassword;
      }

      return pwd;
    }

    void ShowPrivoLorsWebPage()
    {
      PageAccountsUnderSetupWizard pagePrivoLors = GetTemplateChild("PART_PagePrivoLorsWebPage") as PageAccountsUnderSetupWizard;
      if (pagePrivoLors != null)
      {
        pagePrivoLors.SetSessionId(GetSessionId());
        pagePrivoLors.SetAuthorizationMode();
      }
    }
  }
}
