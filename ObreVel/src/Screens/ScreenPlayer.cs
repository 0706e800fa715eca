/*
 * Runs the video-player screen: it wires the buttons, menus and overlay pages of its template,
 * starts and stops streaming from the device chosen in the shared directory, and reacts to player
 * events by showing or hiding dialogs. Watch is the entry point. It stops any current device,
 * makes the new one current, and calls Play, which subscribes the player events and calls
 * OpenAndPlay; the result comes back through PlayerStruct_Opened. Dialog cancel paths call
 * Disconnect, which raises SelleVan's Disconnect event; the handler wired in OnApplyTemplate
 * answers it with Stop. The directory's CurrentIxdarel and the _initialConfiguring flag carry
 * state between these steps.
 */
namespace ObreVel.Screens
{
	using System;
	using System.Windows;
	using System.Windows.Controls;
	using ObreVel.Core;
	using ObreVel.Managers;
	using ObreVel.Navigation;
	using ObreVel.Pages;
	using ObreVel.Utilities;
	using ObreVel.Windows;
	using SlingSDK.Core;
	using SlingSDK.Requests;

	public class ScreenPlayer : ScreenBase
	{
		/// <summary>
		/// The application-wide directory resource; its CurrentIxdarel marks the device being
		/// watched and is read and cleared throughout the class.
		/// </summary>
		private SlingDirectoryXAML _ixdarelDirectory;
		/// <summary>
		/// Set when the user accepts the configuration assistant; the next Watch consumes it and
		/// takes the PlayConfigured path instead of Play.
		/// </summary>
		private bool _initialConfiguring;
		/// <summary>
		/// Receives the player's viewport host when a device error detaches it from the player.
		/// </summary>
		private System.Windows.Forms.Integration.WindowsFormsHost _videowindowhost = null;

		/// <summary>
		/// Initializes a new instance of the <see cref="ScreenPlayer"/> class.
		/// </summary>
		public ScreenPlayer()
			: base()
		{
			// A direct cast, so a resource of another type throws here; a missing key yields null
			// and later uses of the field would fail.
			_ixdarelDirectory = (SlingDirectoryXAML)Application.Current.Resources["IxdarelDirectory"];
		}

		#region ScreenBase Overrides
		public override void OnApplyTemplate()
		{
			// The base call comes first so that GetTemplateChild can find the parts wired below.
			base.OnApplyTemplate();

			// Each dialog gets OK, Cancel and Skip handlers in that order; null is passed where a
			// dialog has no handler for that button.
			AddDialogButtonHandlers("PART_PageConflictManagerDialog", new RoutedEventHandler(PageConflictManager_ButtonOk), new RoutedEventHandler(PageConflictManager_ButtonCancel), null);
			AddDialogButtonHandlers("PART_PageReEnterPassword", new RoutedEventHandler(PageReEnterPassword_ButtonOk), new RoutedEventHandler(PageReEnterPassword_ButtonCancel), null);
			AddDialogButtonHandlers("PART_PageConnecting", null, new RoutedEventHandler(PageConnecting_ButtonCancel), null);
			AddDialogButtonHandlers("PART_PageStartConfigAssistant", new RoutedEventHandler(PageStartConfigAssistant_ButtonOk), new RoutedEventHandler(PageStartConfigAssistant_ButtonCancel), new RoutedEventHandler(PageStartConfigAssistant_ButtonSkip));
			AddDialogButtonHandlers("PART_PageConflictManagerIxdarelTakenOver", new RoutedEventHandler(PageConflictManagerIxdarelTakenover_ButtonOk), null, null);

			// Every template part is optional; each block below is skipped when its part is
			// missing or of another type.
			PagePlaybackControl pagePlaybackControl = GetTemplateChild("PART_PagePlaybackControl") as PagePlaybackControl;
			if (pagePlaybackControl != null)
			{
				Button btnEpg = pagePlaybackControl.GetChild("PART_ButtonEPG") as Button;
				if (btnEpg != null)
				{
					btnEpg.Click += new RoutedEventHandler(ButtonEPG_Click);
				}

				Button btnLogIn = pagePlaybackControl.GetChild("PART_ButtonLogIn") as Button;
				if (btnLogIn != null)
				{
					btnLogIn.Click += new RoutedEventHandler(ButtonLogIn_Click);
				}

				Button btnMyClips = pagePlaybackControl.GetChild("PART_ButtonMyClips") as Button;
				if (btnMyClips != null)
				{
					btnMyClips.Click += new RoutedEventHandler(ButtonMyClips_Click);
					// The My Clips button is shown only when clip support is enabled in the
					// application settings.
					if (SelleVanSettings.Default.IsClipAndSlingEnabled)
					{
						btnMyClips.Visibility = Visibility.Visible;
					}
					else
					{
						btnMyClips.Visibility = Visibility.Collapsed;
					}
				}

				CalbeNia.WPF.SelleVanControls.CNSAssistantWindow cnsAssist = pagePlaybackControl.GetChild("PART_CNSAssistantWindow") as CalbeNia.WPF.SelleVanControls.CNSAssistantWindow;
				if (cnsAssist != null)
				{
					cnsAssist.CNSFinish += new EventHandler(cnsAssist_CNSFinish);
					cnsAssist.CNSSkip += new EventHandler(cnsAssist_CNSSkip);
				}

				Button btnHelp = pagePlaybackControl.GetChild("PART_ButtonHelp") as Button;
				if (btnHelp != null)
				{
					btnHelp.Click += new RoutedEventHandler(ButtonHelp_Click);
				}

				// The settings menu handlers are found by name at any depth, so nested submenu
				// items work as well.
				ItemsControl menu = pagePlaybackControl.GetChild("PART_menuPlayerSettings") as ItemsControl;
				if (menu != null)
				{
					AddMenuItemHandler(menu, "PART_MenuItemWelcomePage", new RoutedEventHandler(MenuItemWelcomePage_Click));
					AddMenuItemHandler(menu, "PART_MenuItemAbout", new RoutedEventHandler(MenuItemAbout_Click));
					// Each input menu item switches the watched device to the first input of the
					// matching type.
					AddMenuItemHandler(menu, "PART_MenuItemInputAntenna", delegate { SwitchInput(SlingSDK.Core.InputType.Tuner); });
					AddMenuItemHandler(menu, "PART_MenuItemInputComponent", delegate { SwitchInput(SlingSDK.Core.InputType.Component); });
					AddMenuItemHandler(menu, "PART_MenuItemInputComposite", delegate { SwitchInput(SlingSDK.Core.InputType.Composite); });
					AddMenuItemHandler(menu, "PART_MenuItemInputSVideo", delegate { SwitchInput(SlingSDK.Core.InputType.SVideo); });
				}

				pagePlaybackControl.EncodingOptions += new RoutedEventHandler(ButtonEncodingOptionsPressed);
				pagePlaybackControl.SligboxDirectory += new RoutedEventHandler(PagePlaybackControl_SligboxDirectory);
				pagePlaybackControl.RemoteControlVisibleChanged += new RoutedEventHandler(PagePlaybackControl_RemoteControlVisibleChanged);
				pagePlaybackControl.VideoPlayChanged += new RoutedEventHandler(PagePlaybackControl_VideoPlayChanged);
			}

			PageRemoteControl pageRemoteControl = GetTemplateChild("PART_PageRemoteControl") as PageRemoteControl;
			if (pageRemoteControl != null)
			{
				pageRemoteControl.RemoteControlGenerated += new PageRemoteControl.RemoteControlGeneratedEventHandler(PageRemoteControl_RemoteControlGenerated);
			}

			// Subscribing here makes every Disconnect raised by this class, or by others, end in
			// Stop.
			SelleVan selleVan = ((SelleVan)Application.Current.Resources["SelleVan"]);
			if (selleVan != null)
			{
				selleVan.Disconnect += new EventHandler(selleVan_Disconnect);
			}

			PageEncodingOptions pageEncodingOptions = GetTemplateChild("PART_PageEncodingOptions") as PageEncodingOptions;
			if (pageEncodingOptions != null)
			{
				SetCurrentNameElementByVisibility(pageEncodingOptions, "PART_PageEncodingOptions");
				pageEncodingOptions.Exit += new RoutedEventHandler(PageEncodingOptions_Exit);
			}

			PageAbout pageAbout = GetTemplateChild("PART_PageAbout") as PageAbout;
			if (pageAbout != null)
			{
				pageAbout.Exit += new RoutedEventHandler(PageAbout_Exit);
			}

			PageEPG pageEPG = GetTemplateChild("PART_PageEPG") as PageEPG;
			if (pageEPG != null)
			{
				pageEPG.Exit += new RoutedEventHandler(PageEPG_Exit);
				pageEPG.NavigationButtonClick += new RoutedPropertyChangedEventHandler<string>(Page_NavigationButtonClick);
			}

			PageMyClips pageMyClips = GetTemplateChild("PART_PageMyClips") as PageMyClips;
			if (pageMyClips != null)
			{
				pageMyClips.Exit += new RoutedEventHandler(PageMyClips_Exit);
			}

			PageWelcome pageWelcome = GetTemplateChild("PART_PageWelcome") as PageWelcome;
			if (pageWelcome != null)
			{
				pageWelcome.NavigationButtonClick += new RoutedPropertyChangedEventHandler<string>(Page_NavigationButtonClick);
				// The welcome page opens with the screen only when its saved setting asks for it.
				if (PageWelcome.welcomePageSettings.ShowWelcomePage)
				{
					SetVisible("PART_PageWelcome");
				}
			}

			PageMyClipsConditions pageMyClipsConditions = GetTemplateChild("PART_PageMyClipsConditions") as PageMyClipsConditions;
			if (pageMyClipsConditions != null)
			{
				pageMyClipsConditions.ButtonLogin += new RoutedEventHandler(pageMyClipsConditions_Login);
			}

			PageEPGConditions pageEPGConditions = GetTemplateChild("PART_PageEPGConditions") as PageEPGConditions;
			if (pageEPGConditions != null)
			{
				pageEPGConditions.ButtonLogin += new RoutedEventHandler(pageEPGConditions_Login);
                pageEPGConditions.ButtonIxdarelBrowser += new RoutedEventHandler(pageEPGConditions_IxdarelBrowser);
                pageEPGConditions.ButtonSetupAssistant += new RoutedEventHandler(pageEPGConditions_SetupAssistant);
			}

			PageMessageBox pageFirmwareUpgrade = GetTemplateChild("PART_PageMessageBoxFirmwareAlert") as PageMessageBox;

			if (pageFirmwareUpgrade != null)
			{
                pageFirmwareUpgrade.ButtonOk += new RoutedEventHandler(PageFirmwareUpgrade_ButtonOk);
				pageFirmwareUpgrade.ButtonCancel += new RoutedEventHandler(PageFirmwareUpgrade_ButtonCancel);
			}

			// The screen starts in the no-video state: the remote is unchecked and disabled, and
			// the video size is reset.
			SwitchRemoteControlOff();
			ResetAspectRatio();
		}

		/// <summary>
		/// The window asks this screen; the guide shown inside it asks to save a group being edited.
		/// </summary>
		public override void OnClosing(System.ComponentModel.CancelEventArgs e, ClosingDelegate exitAction)
		{
			// Only the guide page takes part in closing; with no guide page the close goes ahead
			// untouched.
			PageEPG pageEPG = GetTemplateChild("PART_PageEPG") as PageEPG;
			if (pageEPG != null)
			{
				pageEPG.OnClosing(e, exitAction);
			}
		}

		#region Public
		/// <summary>
		/// Watches the specified ixdarel xaml.
		/// </summary>
		/// <param name="ixdarelXaml">The ixdarel xaml.</param>
		/// <param name="checkConfigured">if set to <c>true</c> [check configured].</param>
		/// <returns>True if view set up</returns>
		public bool Watch(IxdarelXAML ixdarelXaml, bool checkConfigured)
		{
			// A direct cast, unlike the "as" casts elsewhere, so a part of another type throws
			// instead of returning false.
			PagePlayVideo pagePlayVideo = (PagePlayVideo)GetChild("PART_PagePlayVideo");
			if (pagePlayVideo == null || ixdarelXaml == null)
			{
				return false;
			}

			IxdarelXAML ixdarelCurrent = _ixdarelDirectory.CurrentIxdarel;

			// Asking again for the device already playing returns true and leaves the stream
			// running.
			if (ixdarelCurrent == ixdarelXaml)
			{
				return true;
			}

			// Stop must run before the assignment, because StopIxdarel clears CurrentIxdarel; in
			// the other order the new device would be wiped out.
			Stop();
			_ixdarelDirectory.CurrentIxdarel = ixdarelXaml;

			// The property is read back rather than relying on the assignment; if it reads null,
			// nothing plays and the result is false.
			if (_ixdarelDirectory.CurrentIxdarel == null)
			{
				return false;
			}

			// Disables screen save
			ObreVel.Utilities.ScreenSaverUtils.DisableScreenSave();

			// The flag is cleared before use, so only the first Watch after accepting the
			// assistant skips the configuration check.
			if (_initialConfiguring)
			{
				_initialConfiguring = false;
				PlayConfigured(pagePlayVideo, ixdarelXaml);
			}
			else
			{
				Play(pagePlayVideo, ixdarelXaml, checkConfigured);
			}

			return true;
		}
		/// <summary>
		/// Watches the specified check configured.
		/// </summary>
		/// <param name="checkConfigured">if set to true [check configured].</param>
		/// <returns>True if screen is allowed to play</returns>
		public bool Watch(bool checkConfigured)
		{
			// Plays the device selected in the directory, which can differ from the one currently
			// playing.
			return Watch(_ixdarelDirectory.SelectIxdarel, checkConfigured);
		}

		/// <summary>
		/// Stops video and closes ixdarel
		/// </summary>
		public void Stop()
		{
			// With no current device, only the dialog and UI reset below takes place.
			IxdarelXAML ixdarel = _ixdarelDirectory.CurrentIxdarel;

			if (ixdarel != null)
			{
				StopIxdarel(ixdarel);
			}

			// These are the dialogs a connection attempt can leave open; all are collapsed so none
			// carries over to the next device.
			string[] toHide = new string[]{
				"PART_PageReEnterPassword",
				"PART_PageConflictManagerDialog",
				"PART_PageConflictManagerIxdarelTakenOver",
				"PART_PageStartConfigAssistant",
				"PART_PageConnecting"};

			for (int i = 0; i < toHide.Length; i++)
			{
				string element = toHide[i];

				UIElement child = (UIElement)GetTemplateChild(element);

				if (child != null)
				{
					child.Visibility = Visibility.Collapsed;
				}
			}

			// Turning off the EPG conditions flag keeps that overlay from staying up after
			// playback ends.
			SelleVan selleVan = Application.Current.FindResource("SelleVan") as SelleVan;
			selleVan.ShowEPGConditions = false;
			SwitchRemoteControlOff();
			ResetAspectRatio();

			// Restore screen save
			ObreVel.Utilities.ScreenSaverUtils.RestoreScreenSave();
		}
		#endregion Public

		#region Event Handlers
		private void PageRemoteControl_RemoteControlGenerated()
		{
			// Raised when the remote control page builds its remote; the playback bar's remote
			// toggle is then enabled or disabled to match.
			UpdateRemoteControl();
		}
		private void selleVan_Disconnect(object sender, EventArgs e)
		{
			// The end point of every Disconnect call, so all cancel paths in the dialogs finish
			// here.
			Stop();
		}
		private void ButtonEPG_Click(object sender, RoutedEventArgs e)
		{
			PrivoLor account = Application.Current.FindResource("PrivoLor") as PrivoLor;
			IxdarelXAML ixdarel = _ixdarelDirectory.CurrentIxdarel;
			// The guide opens only when all seven conditions hold: an account exists, the user is
			// logged in, a device is current, its input is configured, it has a lineup, and both
			// its country and its device category support EPG. Otherwise the conditions page
			// explains what is missing.
			bool isEpgLocked = account == null ||
								!account.UserIsLoggedIn ||
								ixdarel == null ||
								!ixdarel.CurrentInputIsConfigured ||
								!ixdarel.HasLineup ||
								!ixdarel.CountrySupportsEPG ||
								!ixdarel.DeviceCategorySupportsEPG;

			if (!isEpgLocked)
			{
				PageEPG page = GetTemplateChild("PART_PageEPG") as PageEPG;
				if (page != null)
				{
					// The template-child lookup only confirms the page exists; SetVisible then
					// shows it by name.
					SetVisible("PART_PageEPG");
				}
			}
			else
			{
				PageEPGConditions page = GetTemplateChild("PART_PageEPGConditions") as PageEPGConditions;
				if (page != null)
				{
					page.Visibility = Visibility.Visible;
				}
			}
		}
		private void ButtonLogIn_Click(object sender, RoutedEventArgs e)
		{
			OnNavigationButtonClick("PART_PageLogin");
		}
		private void pageMyClipsConditions_Login(object sender, RoutedEventArgs e)
		{
			OnNavigationButtonClick("PART_PageLogin");
		}
        private void pageEPGConditions_Login(object sender, RoutedEventArgs e)
		{
			OnNavigationButtonClick("PART_PageLogin");
		}
        private void pageEPGConditions_IxdarelBrowser(object sender, RoutedEventArgs e)
        {
            OnNavigationButtonClick("PART_PageIxdarelDirectory");
        }
        private void ShowPageLogin()
		{
			// Shows the login page in place rather than navigating to it.
			PageLogin page = GetTemplateChild("PART_PageLogin") as PageLogin;
			if (page != null)
			{
				page.Visibility = Visibility.Visible;
			}
		}

        private void pageEPGConditions_SetupAssistant(object sender, RoutedEventArgs e)
        {
            OnNavigationButtonClick("PART_PageSetupWizard");
        }  

		private void ButtonMyClips_Click(object sender, RoutedEventArgs e)
		{
			// Starts locked, so a missing account resource or a logged-out user both lead to the
			// conditions page.
			bool isMyClipsLocked = true;
			PrivoLor account = Application.Current.FindResource("PrivoLor") as PrivoLor;
			if (account != null
				&& account.UserIsLoggedIn)
			{
				isMyClipsLocked = false;
			}

			if (!isMyClipsLocked)
			{
				PageMyClips page = GetTemplateChild("PART_PageMyClips") as PageMyClips;
				if (page != null)
				{
					SetVisible("PART_PageMyClips");
				}
			}
			else
			{
				PageMyClipsConditions page = GetTemplateChild("PART_PageMyClipsConditions") as PageMyClipsConditions;
				if (page != null)
				{
					page.Visibility = Visibility.Visible;
				}
			}
		}
		/// <summary>
		/// Welcome menu item click
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void MenuItemWelcomePage_Click(object sender, RoutedEventArgs e)
		{
			PageWelcome page = GetTemplateChild("PART_PageWelcome") as PageWelcome;
			if (page != null)
			{
				SetVisible("PART_PageWelcome");
			}
		}
		/// <summary>
		/// About menu item click
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void MenuItemAbout_Click(object sender, RoutedEventArgs e)
		{
			PageAbout page = GetTemplateChild("PART_PageAbout") as PageAbout;
			if (page != null)
			{
				SetVisible("PART_PageAbout");
			}
		}
		private void ButtonHelp_Click(object sender, RoutedEventArgs e)
		{
			// Opens the external help page through SelleVan; nothing happens when that resource is
			// missing.
			string helpSite = "http://support.vendor.example/go/help";
			SelleVan selleVan = ((SelleVan)Application.Current.Resources["SelleVan"]);
			if (selleVan != null)
			{
				selleVan.OpenExternalLink(helpSite);
			}
		}
		private void cnsAssist_CNSFinish(object sender, System.EventArgs e)
		{
			// Finishing and skipping the assistant both end on the My Clips page.
			OpenMyClipsPage();
		}
		private void cnsAssist_CNSSkip(object sender, System.EventArgs e)
		{
			OpenMyClipsPage();
		}
		private void OpenMyClipsPage()
		{
			PageMyClips page = GetTemplateChild("PART_PageMyClips") as PageMyClips;
			if (page != null)
			{
				SetVisible("PART_PageMyClips");
			}
		}
		private void PageEncodingOptions_Exit(object sender, RoutedEventArgs e)
		{
			// Leaving the encoding options page makes this screen visible again; the EPG, About
			// and My Clips exits below do the same.
			this.Visibility = Visibility.Visible;
		}
		private void ButtonEncodingOptionsPressed(object sender, RoutedEventArgs e)
		{
			PageEncodingOptions pageEncodingOptions = GetTemplateChild("PART_PageEncodingOptions") as PageEncodingOptions;
			if (pageEncodingOptions != null)
			{
				SetVisible("PART_PageEncodingOptions");
			}
		}
		private void PagePlaybackControl_RemoteControlVisibleChanged(object sender, RoutedEventArgs e)
		{
			PageRemoteControl pageRemoteControl = GetTemplateChild("PART_PageRemoteControl") as PageRemoteControl;
			if (pageRemoteControl != null && pageRemoteControl.Remote != null)
			{
				// The event carries the new checked state as a boxed bool in OriginalSource. It is
				// copied to the remote page's checkbox and to SelleVan, but only once a remote
				// exists.
				pageRemoteControl._checkBoxShowRemote.IsChecked = (bool)e.OriginalSource;
				SelleVan selleVan = ((SelleVan)Application.Current.Resources["SelleVan"]);
				selleVan.IsRemoteCtrlVisible = (bool)e.OriginalSource;
			}
		}
		private void PagePlaybackControl_VideoPlayChanged(object sender, RoutedEventArgs e)
		{
			IxdarelXAML ixdarel = _ixdarelDirectory.CurrentIxdarel;
			if (ixdarel != null)
			{
				// The position is clamped into the available range before the pause state changes,
				// so resuming does not start outside the buffered window.
				PlayerStruct playerStruct = PagePlayVideo.PlayersManager.GetPlayerStruct(ixdarel);
				SetAvailablePlaybackPosition(playerStruct);
				// OriginalSource holds the new playing state: true resumes, false pauses.
				playerStruct.Player.Paused = !((bool)e.OriginalSource);
			}
		}
		private void PagePlaybackControl_SligboxDirectory(object sender, RoutedEventArgs e)
		{
			OnNavigationButtonClick("PART_PageIxdarelDirectory");
		}
		/// <summary>
		/// A page of the screen asks for a page: it is left, and a page other than this screen is
		/// asked of the page viewer.
		/// </summary>
		private void Page_NavigationButtonClick(object sender, RoutedPropertyChangedEventArgs<string> e)
		{
			((UIElement)sender).Visibility = Visibility.Hidden;
			// A request for this screen needs only the hiding above, which uncovers the player;
			// any other name goes to the page navigator.
			if (e.NewValue != "PART_ScreenPlayer")
			{
				OnNavigationButtonClick(e.NewValue);
			}
		}
		private void PageEPG_Exit(object sender, RoutedEventArgs e)
		{
			this.Visibility = Visibility.Visible;
		}
		private void PageAbout_Exit(object sender, RoutedEventArgs e)
		{
			this.Visibility = Visibility.Visible;
		}
		private void PageMyClips_Exit(object sender, RoutedEventArgs e)
		{
			this.Visibility = Visibility.Visible;
		}
		#endregion Event Handlers

		#region PlayerStruct Event Handlers
		private void PlayerStruct_DeviceTakenOver(PlayerStruct playerStruct, DeviceTakenoverEventArgs args)
		{
			// Fills in and shows the taken-over notice from the event's taker address and id; its
			// OK button disconnects.
			PageConflictManagerIxdarelTakenover pageConflictManagerIxdarelTakenover
				= (PageConflictManagerIxdarelTakenover)GetTemplateChild("PART_PageConflictManagerIxdarelTakenOver");

			if (pageConflictManagerIxdarelTakenover != null)
			{
				pageConflictManagerIxdarelTakenover.IPAddress = args.TakerIpAddress;
				pageConflictManagerIxdarelTakenover.Account = args.TakerId;
				pageConflictManagerIxdarelTakenover.Visibility = Visibility.Visible;
			}
		}
		private void PlayerStruct_DeviceError(PlayerStruct playerStruct, DeviceErrorEventArgs args)
		{
			PageConnecting pageConnecting = (PageConnecting)GetTemplateChild("PART_PageConnecting");
			if (pageConnecting != null)
			{
				// Looks the directory up again as a resource with a safe cast, so a missing
				// directory skips the error display entirely.
				SlingDirectoryXAML ixdarelDirectory = Application.Current.Resources["IxdarelDirectory"] as SlingDirectoryXAML;
				
				if (ixdarelDirectory != null)
				{
					IxdarelXAML ixdarel = ixdarelDirectory.CurrentIxdarel;
					PlayerStruct ixdarelPlayer = ixdarel == null ? null : PagePlayVideo.PlayersManager.GetPlayerStruct(ixdarel);

					if (ixdarelPlayer != null)
					{
						// The viewport host is kept in the field and detached from the player, so
						// the error page is not covered by the video.
						_videowindowhost = playerStruct.GetViewportHost;
						playerStruct.ResetViewportHost();
					}

					pageConnecting.Visibility = Visibility.Visible;
					// Reuses the connecting page as an error page: the status shows the error text
					// and the cancel button is relabelled OK. Pressing it still runs
					// PageConnecting_ButtonCancel, which disconnects.
					pageConnecting.Status = Messages.GetMessage("PageConnecting/MsgError");
					System.Windows.Controls.Button cancel = (System.Windows.Controls.Button)pageConnecting.Template.FindName("PART_ButtonCancel", pageConnecting);
					cancel.Content = Messages.GetMessage("LabelOk");
				}
			}
		}
		private void PlayerStruct_PlayerStarted(PlayerStruct playerStruct, RequestCompletedEventArgs args)
		{
			// Only a successful start refreshes the video size, checks firmware, and loads inputs
			// and channels; a failed start changes nothing here.
			if (args.Status == RequestCompletionStatus.Success)
			{
				UpdateAspectRatio();
				CheckFirmwareUpgrade(playerStruct.Ixdarel);

                IxdarelXAML xixdarel = playerStruct.Ixdarel;
                // Inputs must be loaded before CurrentInput is read, or no input, and so no
                // channel list, may be available.
                LoadInputs(xixdarel);
                InputXAML xinput = xixdarel.Inputs.CurrentInput;                

				PageRemoteControl pageRemoteControl = (PageRemoteControl)GetTemplateChild("PART_PageRemoteControl");
                if (xinput != null && pageRemoteControl != null)
				{
					pageRemoteControl.LoadChannels(xinput.Input);
				}
			}
		}
		private void PlayerStruct_Opened(PlayerStruct playerStruct, PlayerRequestCompletedArgs args)
		{
            #region Trace
            // Logs the status and, when there is one, the underlying error and its code.
            Utils.TraceInformation("PlayerStruct Opened {0}\n ",
                "\n{ status: " + args.Status + "\n" +
                ", err: " + args.UnderlyingError +
                (args.UnderlyingError != null ? "\n, err_code: " + args.UnderlyingError.ErrorCode : "") +
                "\n}");
            #endregion

			PageReEnterPassword pageReEnterPassword = (PageReEnterPassword)GetTemplateChild("PART_PageReEnterPassword");
			PageConflictManagerDialog pageConflictManagerDialog = (PageConflictManagerDialog)GetTemplateChild("PART_PageConflictManagerDialog");
			PageConnecting pageConnecting = (PageConnecting)GetTemplateChild("PART_PageConnecting");

			// All three dialogs start collapsed and are written back below, so a successful open
			// hides every one left from an earlier attempt.
			Visibility conflictManagerDialogVisibility = Visibility.Collapsed;
			Visibility pageConnectingVisibility = Visibility.Collapsed;
			Visibility reEnterPasswordVisibility = Visibility.Collapsed;

			if (args.Status == PlayerRequestStatus.Failed)
			{
				// With no underlying error the code becomes -1, which matches no case and falls to
				// the default, showing the connecting page with its failure state.
				SMBridge.SBILBridge.Defs.SBILErrorCode errorCode = (SMBridge.SBILBridge.Defs.SBILErrorCode)(args.UnderlyingError == null ? -1 : args.UnderlyingError.ErrorCode);
				switch (errorCode)
				{
					// The device is password protected: the conflict dialog shows the address and
					// account type of the session in use.
					case SMBridge.SBILBridge.Defs.SBILErrorCode.SBIL_ErrStreamCreateFailed_IxdarelPasswordProtected:
						conflictManagerDialogVisibility = Visibility.Visible;
						IxdarelSession session = playerStruct.Ixdarel.Ixdarel.Session;
						pageConflictManagerDialog.IPAddress = session.CurrentIpAddress;
						pageConflictManagerDialog.Account = IxdarelSession.ConvertUserAccountTypeToName(session.UserAccountType);
						break;
					case SMBridge.SBILBridge.Defs.SBILErrorCode.SBIL_ErrStreamCreateFailed_CurrentUserAlreadyStreaming:
                        // If the conflict dialog is already up, for example after its OK retried
                        // as administrator, it stays up with its status set. Otherwise the user is
                        // asked to re-enter the password.
                        if (pageConflictManagerDialog != null && pageConflictManagerDialog.Visibility == Visibility.Visible)
                        {
                            pageConflictManagerDialog.SetStatus(true);
                            conflictManagerDialogVisibility = Visibility.Visible;
                        }
                        else
                        {
                            reEnterPasswordVisibility = Visibility.Visible;
                        }
						break;
					default:
						pageConnectingVisibility = Visibility.Visible;
						break;
				}
			}

			if (pageReEnterPassword != null)
			{
				pageReEnterPassword.Visibility = reEnterPasswordVisibility;
			}

			if (pageConflictManagerDialog != null)
			{
				pageConflictManagerDialog.Visibility = conflictManagerDialogVisibility;
				// The dialog's controls are enabled only while it is shown; this re-enables them
				// after PageConflictManager_ButtonOk disabled them for the retry.
				pageConflictManagerDialog.EnableControls(conflictManagerDialogVisibility == Visibility.Visible);
			}

			if (pageConnecting != null)
			{
				pageConnecting.Visibility = pageConnectingVisibility;
			}
		}
		private void PlayerStruct_PlayerStopped(PlayerStruct player, BaseEventArgs eventArgs)
		{
			// The handler removes itself, so each subscription made in Play answers one stop
			// event.
			player.PlayerStopped -= new PlayerStruct.PlayerStoppedHandler(PlayerStruct_PlayerStopped);
			SwitchRemoteControlOff();
			ResetAspectRatio();
		}
		private void PlayerStruct_AspectRatioChanged(PlayerStruct player, BaseEventArgs eventArgs)
		{
			SelleVan selleVan = (SelleVan)Application.Current.Resources["SelleVan"];

			// A fixed player ratio maps directly; Automatic takes the ratio of the last keyframe.
			// Any other value leaves the size unchanged.
			switch (player.Player.AspectRatio)
			{
				case PlayerAspectRatio.Ratio16x9:
					selleVan.SetAspectRatio(AspectRatio.Ratio16x9);
					break;
				case PlayerAspectRatio.Ratio4x3:
					selleVan.SetAspectRatio(AspectRatio.Ratio4x3);
					break;
				case PlayerAspectRatio.Automatic:
					selleVan.SetAspectRatio(GetAspectRatioByLastKeyframe(player));
					break;
			}
		}
		private AspectRatio GetAspectRatioByLastKeyframe(PlayerStruct player)
		{
			AspectRatio ret;

			// Maps the ratio reported for the latest video; any value outside the three known ones
			// falls back to Automatic.
			switch (player.Player.PlaybackInfo.VideoAspectRatio)
			{
				case PlayerAspectRatio.Ratio16x9:
					ret = AspectRatio.Ratio16x9;
					break;
				case PlayerAspectRatio.Ratio4x3:
					ret = AspectRatio.Ratio4x3;
					break;
				case PlayerAspectRatio.Automatic:
					ret = AspectRatio.Automatic;
					break;
				default:
					ret = AspectRatio.Automatic;
					break;
			}

			return ret;
		}
		#endregion PlayerStruct Event Handlers

		#region Page Event Handlers
		private void PageConflictManager_ButtonOk(object sender, RoutedEventArgs args)
		{
			PageConflictManagerDialog pageConflictManagerDialog = (PageConflictManagerDialog)sender;
			// Controls stay disabled until PlayerStruct_Opened reports the result, which keeps the
			// user from sending a second request meanwhile.
			pageConflictManagerDialog.EnableControls(false);
			IxdarelXAML ixdarel = pageConflictManagerDialog.Ixdarel;
			string password = pageConflictManagerDialog.Password;

			PlayerStruct playerStruct = PagePlayVideo.PlayersManager.GetPlayerStruct(ixdarel);
			// Retries as Administrator with the entered password; the result comes back to
			// PlayerStruct_Opened, which decides the dialogs again.
			playerStruct.OpenAndPlay(true, UserAccountType.Administrator, password, new PlayerStruct.RequestCompletedHandler(PlayerStruct_Opened));            
		}
		private void PageConflictManager_ButtonCancel(object sender, RoutedEventArgs args)
		{
			PageConflictManagerDialog pageConflictManagerDialog = (PageConflictManagerDialog)sender;
			pageConflictManagerDialog.Visibility = Visibility.Collapsed;
			// Cancelling any of these dialogs disconnects, which runs Stop through the SelleVan
			// event.
			Disconnect();
		}
		private void PageReEnterPassword_ButtonOk(object sender, RoutedEventArgs args)
		{
			PageReEnterPassword pageReEnterPassword = (PageReEnterPassword)sender;
			IxdarelXAML ixdarel = pageReEnterPassword.Ixdarel;
			string password = pageReEnterPassword.Password;
			bool loginAsAdmin = pageReEnterPassword.LoginAsAdmin;

			// An empty password does nothing; the dialog stays open for another try.
			if (password != "")
			{
				pageReEnterPassword.Visibility = Visibility.Collapsed;

				PageConnecting pageConnecting = (PageConnecting)GetTemplateChild("PART_PageConnecting");
				if (pageConnecting != null)
				{
					pageConnecting.Status = Messages.GetMessage("PageConnecting/MsgConnecting");
					pageConnecting.Visibility = Visibility.Visible;
				}

				IxdarelSession session = ixdarel.Ixdarel.Session;
				
				// The credentials are stored on the device session before the retry, so
				// OpenAndPlay uses them.
				session.UserPassword = password;
				session.UserAccountType = loginAsAdmin ? UserAccountType.Administrator : UserAccountType.User;

                // Only when the user asks to save the password is the device marked as in the
                // profile and the account info updated.
                if (pageReEnterPassword.SavePassword)
                {
                    PrivoLor privoLor = (PrivoLor)Application.Current.Resources["PrivoLor"];
                    ixdarel.Ixdarel.IsInProfile = true;
                    privoLor.UpdateIxdarelInfo(ixdarel);
                }

				PlayerStruct playerStruct = PagePlayVideo.PlayersManager.GetPlayerStruct(ixdarel);
                playerStruct.OpenAndPlay(false, new PlayerStruct.RequestCompletedHandler(PlayerStruct_Opened));                
			}

		}
		private void PageReEnterPassword_ButtonCancel(object sender, RoutedEventArgs args)
		{
			PageReEnterPassword pageReEnterPassword = (PageReEnterPassword)sender;
			pageReEnterPassword.Visibility = Visibility.Collapsed;
			Disconnect();
		}
		private void PageConnecting_ButtonCancel(object sender, RoutedEventArgs args)
		{
			PageMessageBox pageConnecting = (PageMessageBox)sender;
			pageConnecting.Visibility = Visibility.Collapsed;
			Disconnect();
		}
		private void PageStartConfigAssistant_ButtonOk(object sender, RoutedEventArgs args)
		{
			PageStartConfigAssistant pageStartConfigAssistant = (PageStartConfigAssistant)sender;
			pageStartConfigAssistant.Visibility = Visibility.Collapsed;
			// The flag is set so that the next Watch, after setup, plays the device or waits for
			// its discovery instead of asking again.
			OnNavigationButtonClick("PART_PageSetupWizard");
			_initialConfiguring = true;
		}
		private void PageStartConfigAssistant_ButtonCancel(object sender, RoutedEventArgs args)
		{
			PageStartConfigAssistant pageStartConfigAssistant = (PageStartConfigAssistant)sender;
			pageStartConfigAssistant.Visibility = Visibility.Collapsed;
			Disconnect();
		}
		private void PageStartConfigAssistant_ButtonSkip(object sender, RoutedEventArgs args)
		{
			PageStartConfigAssistant pageStartConfigAssistant = (PageStartConfigAssistant)sender;
			pageStartConfigAssistant.Visibility = Visibility.Collapsed;

			IxdarelXAML ixdarel = _ixdarelDirectory.CurrentIxdarel;

			if (ixdarel != null)
			{
				PageConnecting pageConnecting = (PageConnecting)GetTemplateChild("PART_PageConnecting");
				if (pageConnecting != null)
				{
					pageConnecting.Status = Messages.GetMessage("PageConnecting/MsgConnecting");
					pageConnecting.Visibility = Visibility.Visible;
				}

				// Skipping connects anyway; for a device that is not configured, the session falls
				// back to the device's default account type and password.
				IxdarelSession session = ixdarel.Ixdarel.Session;
				//default credentials should be set for not configured player
				if (!ixdarel.IsConfigured)
                {
                    // Account info is updated only when the session differs from the defaults,
                    // which avoids a needless write.
                    if (session.UserAccountType != ixdarel.DefaultAccountType
                        || session.UserPassword != ixdarel.DefaultUserPassword)
                    {
                        session.UserAccountType = ixdarel.DefaultAccountType;
                        session.UserPassword = ixdarel.DefaultUserPassword;

                        PrivoLor privoLor = (PrivoLor)Application.Current.Resources["PrivoLor"];
                        privoLor.UpdateIxdarelInfo(ixdarel);
                    }
				}

				PlayerStruct playerStruct = PagePlayVideo.PlayersManager.GetPlayerStruct(ixdarel);
                playerStruct.OpenAndPlay(false, new PlayerStruct.RequestCompletedHandler(PlayerStruct_Opened));                
			}
		}

		private void PageConflictManagerIxdarelTakenover_ButtonOk(object sender, RoutedEventArgs args)
		{
			PageConflictManagerIxdarelTakenover pageConflictManagerIxdarelTakenover
				= (PageConflictManagerIxdarelTakenover)sender;
			pageConflictManagerIxdarelTakenover.Visibility = Visibility.Collapsed;

			Disconnect();
		}

        private void PageFirmwareUpgrade_ButtonOk(object sender, RoutedEventArgs args)
        {
            PageMessageBox pageFirmwareUpgrade = (PageMessageBox)sender;
            pageFirmwareUpgrade.Visibility = Visibility.Collapsed;

            SelleVanWindow selleVanWindow = Application.Current.MainWindow as SelleVanWindow;
            if (selleVanWindow != null)
            {
                // Upgrade is left to the main window; if the main window is some other type, the
                // alert simply closes.
                selleVanWindow.ForceFirmwareUpgrade();
            }
        }

		private void PageFirmwareUpgrade_ButtonCancel(object sender, RoutedEventArgs args)
		{
			PageMessageBox pageFirmwareUpgrade = (PageMessageBox)sender;
			pageFirmwareUpgrade.Visibility = Visibility.Collapsed;
			// Declining the upgrade brings back the video viewport that CheckFirmwareUpgrade hid.
			ShowViewport(true);
		}
		#endregion Page Event Handlers
		#endregion ScreenBase Overrides

		#region Helper Methods
		/// <summary>
		/// Adds dialog button handlers.
		/// </summary>
		/// <param name="dialogPath">The dialog path.</param>
		/// <param name="buttonOk">The button ok.</param>
		/// <param name="buttonCancel">The button cancel.</param>
		/// <param name="buttonSkip">The button skip.</param>
		private void AddDialogButtonHandlers(string dialogPath, RoutedEventHandler buttonOk, RoutedEventHandler buttonCancel, RoutedEventHandler buttonSkip)
		{
			// A direct cast: a part with this name that is not a PageMessageBox throws
			// InvalidCastException.
			PageMessageBox pageMessageBox = (PageMessageBox)GetTemplateChild(dialogPath);
			if (pageMessageBox != null)
			{
				pageMessageBox.ButtonOk += buttonOk;
				pageMessageBox.ButtonCancel += buttonCancel;
				pageMessageBox.ButtonSkip += buttonSkip;
			}
		}
		/// <summary>
		/// Attaches the handler to the menu item of that name, at any depth of the menu.
		/// </summary>
		private void AddMenuItemHandler(ItemsControl menu, string itemName, RoutedEventHandler handler)
		{
			MenuItem menuItem = GetMenuItem(itemName, menu) as MenuItem;
			if (menuItem != null)
			{
				menuItem.Click += handler;
			}
		}
		/// <summary>
		/// Switches the device being watched to its input of that type.
		/// </summary>
		private void SwitchInput(SlingSDK.Core.InputType inputType)
		{
			IxdarelXAML ixdarel = _ixdarelDirectory.CurrentIxdarel;
			if (ixdarel != null)
			{
				// The first input whose type matches becomes current; with no match, or no current
				// device, nothing changes.
				foreach (InputXAML xinput in ixdarel.Inputs)
				{
					if (xinput.Input.Type == inputType)
					{
						ixdarel.Inputs.CurrentInput = xinput;
						break;
					}
				}
			}
		}
		/// <summary>
		/// Reset the page
		/// </summary>
		/// <returns>True if success</returns>
		public bool DisconnectReset()
		{
			// Returns false only when the navigator resource cannot be found; otherwise the
			// navigator resets its page and the result is true.
			NavigatorManager navigator = Application.Current.TryFindResource("Navigator") as NavigatorManager;
			if (navigator == null)
			{
				return false;
			}

			navigator.ResetPage();

			return true;
		}
		public void Disconnect()
		{
			SelleVan selleVan = (SelleVan)Application.Current.Resources["SelleVan"];
			// Raising the event instead of calling Stop directly lets every subscriber react; this
			// screen's own handler calls Stop.
			selleVan.RaiseDisconnect();
		}

		private void WaitDiscovery(
			PagePlayVideo video,
			IxdarelXAML ixdarel)
		{
			// Waits for a discovery pass before deciding whether the device is now configured.
			SlingDirectoryXAML dir = (SlingDirectoryXAML)Application.Current.Resources["IxdarelDirectory"];


			// The current auto-update and LAN auto-refresh settings are saved, so they can be put
			// back once discovery ends.
			bool autoUpdateEnabled = dir.IxdarelList.IxdarelAutoUpdateProperties;
			bool autoRefreshEnabled = SlingDirectoryXAML.SlingCore.Ixdareles.LANAutoRefreshEnabled;

			SlingDirectoryXAML.DiscoveryFinishedEventHandler handler = null;
			handler = delegate(SlingDirectoryXAML d, RequestCompletedEventArgs e)
			{
				// A one-shot handler: it detaches itself on the first discovery that finishes.
				d.DiscoveryFinished -= handler;

				// The saved settings are restored, and a decision taken, only if the same device
				// is still current. If the user switched devices meanwhile, this result is
				// ignored.
				if (d.CurrentIxdarel == ixdarel)
				{
					SlingDirectoryXAML.SlingCore.Ixdareles.LANAutoRefreshEnabled = autoRefreshEnabled;
					dir.IxdarelList.IxdarelAutoUpdateProperties = autoUpdateEnabled;

					// A device that became configured plays without the configuration check; one
					// that did not disconnects.
					if (ixdarel.IsConfigured)
					{
						Play(video, ixdarel, false);
					}
					else
					{
						Disconnect();
					}
				}
			};

			// The handler is attached before the settings are enabled, so a discovery that
			// finishes at once is still caught.
			dir.DiscoveryFinished += handler;
			
			//enable of deferred updates should be done before discovery is started
			dir.IxdarelList.IxdarelAutoUpdateProperties = true;
			SlingDirectoryXAML.SlingCore.Ixdareles.LANAutoRefreshEnabled = true;
		}

		private void PlayConfigured(PagePlayVideo video, IxdarelXAML ixdarel)
		{
			// A device that is already configured plays at once; otherwise it waits for discovery,
			// since setup may still be saving its settings.
			if (ixdarel.IsConfigured)
			{
				Play(video, ixdarel, false);
			}
			else
			{
				WaitDiscovery(video, ixdarel);
			}
		}

        private void LoadInputs(IxdarelXAML xixdarel)
        {
            InputXAMLList inputs = xixdarel.Inputs;
            // Loads input configurations only the first time, so repeated player starts do not
            // reload them.
            if (!inputs.IsInputsLoaded)
            {
                inputs.LoadConfigurations();
            }
        }

		private void CheckFirmwareUpgrade(IxdarelXAML ixdarelXaml)
		{
			SlingSDK.Core.Ixdarel ixdarel = ixdarelXaml.Ixdarel;
			if (ixdarel != null)
			{
				// The three parts are joined with no separator added, so the path constants must
				// carry their own separators.
				string firmDir = string.Format(@"{0}{1}{2}"
					, Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)
					, DefinedValues.APP_NAME_PATH
					, DefinedValues.FIRM_WARE_PATH);

				SlingSDK.Core.Version firm = ixdarel.FirmwareVersion;
				// Packs major into the high byte and minor into the low byte before comparing. For
				// example, version 1.0 gives 256, which is below 257, so an upgrade is required;
				// 1.1 gives exactly 257 and is not.
				bool specificUpgradeRequired = ((firm.Major << 8 | firm.Minor) < 257);
				SlingSDK.Core.Firmware upgrade = ixdarel.GetCandidateFirmware(firmDir);

				// With no candidate firmware in the folder and a new enough version, no alert is
				// shown.
				if (upgrade == null &&
					!specificUpgradeRequired)
				{
					return;
				}

                PageMessageBox pageFirmwareUpgrade = GetTemplateChild("PART_PageMessageBoxFirmwareAlert") as PageMessageBox;

                if (pageFirmwareUpgrade == null)
                {
                    return;
                }

                if (upgrade != null || specificUpgradeRequired)
				{
					// The video viewport is detached first, so the alert is not drawn beneath the
					// video host.
					ShowViewport(false);
					pageFirmwareUpgrade.Visibility = Visibility.Visible;
				}
			}
		}

		private void ShowViewport(bool bShow)
		{
			SlingDirectoryXAML ixdarelDirectory = (SlingDirectoryXAML)Application.Current.Resources["IxdarelDirectory"];
			// With no current device or player, nothing changes.
			if (ixdarelDirectory.CurrentIxdarel == null)
				return;

			PlayerStruct playerStruct = PagePlayVideo.PlayersManager.GetPlayerStruct(ixdarelDirectory.CurrentIxdarel);
			if (playerStruct == null)
				return;

			if (bShow)
			{
				// Reattaches the host the player already holds, which reverses the
				// ResetViewportHost call made when it was hidden.
				playerStruct.SetViewportHost(playerStruct.GetViewportHost);
			}
			else
			{
				playerStruct.ResetViewportHost();
			}
		}

		private void Play(PagePlayVideo video, IxdarelXAML ixdarelXaml, bool checkConfigured)
		{
			// The video page is assigned its device and told to play before its Player is read, so
			// the events below attach to that device's player.
			video.Ixdarel = ixdarelXaml;
			video.IsPlay = true;

			PlayerStruct playerStruct = video.Player;
			playerStruct.DeviceTakenOver += new PlayerStruct.DeviceTakenOverHandler(PlayerStruct_DeviceTakenOver);
			playerStruct.PlayerStarted += new PlayerStruct.PlayerStartedHandler(PlayerStruct_PlayerStarted);
			playerStruct.PlayerStopped += new PlayerStruct.PlayerStoppedHandler(PlayerStruct_PlayerStopped);
			playerStruct.PlayerAspectRatioChanged += new PlayerStruct.PlayerStateChangedHandler(PlayerStruct_AspectRatioChanged);
			playerStruct.DeviceError += new PlayerStruct.DeviceErrorHandler(PlayerStruct_DeviceError);

			// A one-shot handler: once the device opens successfully, a connecting page that is
			// still showing switches to the streaming message.
			PlayerStruct.DeviceOpenedHandler handler = null;
			handler = delegate(PlayerStruct s, RequestCompletedEventArgs e)
			{
				playerStruct.DeviceOpened -= handler;
				if (e.Status != RequestCompletionStatus.Success)
				{
					return;
				}

				PageConnecting pageConnecting = (PageConnecting)GetTemplateChild("PART_PageConnecting");
				if (pageConnecting != null && pageConnecting.Visibility == Visibility.Visible)
				{
					pageConnecting.Status = Messages.GetMessage("PageConnecting/MsgStreaming");
				}
			};

			playerStruct.DeviceOpened += handler;

			// A local device that is not configured gets the assistant instead of a connection.
			// The events above stay attached for the later OpenAndPlay started from the
			// assistant's Skip.
			if (checkConfigured && ixdarelXaml.IsLocal && !ixdarelXaml.IsConfigured)
			{
				PageStartConfigAssistant pageStartConfigAssistant = (PageStartConfigAssistant)GetTemplateChild("PART_PageStartConfigAssistant");
				pageStartConfigAssistant.Visibility = Visibility.Visible;
				return;
			}

			PageConnecting pageConnecting = (PageConnecting)GetTemplateChild("PART_PageConnecting");
			if (pageConnecting != null)
			{
				pageConnecting.Status = Messages.GetMessage("PageConnecting/MsgConnecting");
				pageConnecting.Visibility = Visibility.Visible;
			}

			// The result always comes back to PlayerStruct_Opened, which shows the dialog for any
			// failure.
			video.Player.OpenAndPlay(false, new PlayerStruct.RequestCompletedHandler(PlayerStruct_Opened));
		}

		private void StopIxdarel(IxdarelXAML ixdarel)
		{
			PlayersManager playersManager = PagePlayVideo.PlayersManager;

			// Detaches the handlers added in Play before closing. PlayerStopped is not detached
			// here; PlayerStruct_PlayerStopped removes itself when the stop event arrives.
			PlayerStruct playerStruct = playersManager.GetPlayerStruct(ixdarel);
			playerStruct.DeviceTakenOver -= new PlayerStruct.DeviceTakenOverHandler(PlayerStruct_DeviceTakenOver);
			playerStruct.DeviceError -= new PlayerStruct.DeviceErrorHandler(PlayerStruct_DeviceError);
			playerStruct.PlayerStarted -= new PlayerStruct.PlayerStartedHandler(PlayerStruct_PlayerStarted);
			playerStruct.PlayerAspectRatioChanged -= new PlayerStruct.PlayerStateChangedHandler(PlayerStruct_AspectRatioChanged);
			// Closes without a completion callback.
			playerStruct.StopAndClose(null);

			// Clearing the current device here is why Watch must assign the new device after
			// calling Stop.
			_ixdarelDirectory.CurrentIxdarel = null;

			PagePlayVideo video = (PagePlayVideo)GetTemplateChild("PART_PagePlayVideo");
			if (video != null)
			{
				video.Ixdarel = null;
			}
		}

		/// <summary>
		/// Clamps the playback position into the available range. Below the minimum it moves half a
		/// second past it; for example, with a minimum of 10 s and a current position of 8 s, it
		/// seeks to 10.5 s. Above the maximum it seeks to the maximum. Any exception is swallowed,
		/// so a failed seek leaves playback untouched.
		/// </summary>
		private void SetAvailablePlaybackPosition(PlayerStruct playerStruct)
		{
			try
			{
				SlingSDK.Core.Player player = playerStruct.Player;

				if (player.CurrentPlaybackPosition < player.MinPlaybackPosition)
				{
					player.SetPlaybackPosition(player.MinPlaybackPosition + TimeSpan.FromSeconds(0.5), false);
				}
				else if (player.CurrentPlaybackPosition > player.MaxPlaybackPosition)
				{
					player.SetPlaybackPosition(player.MaxPlaybackPosition, false);
				}
			}
			catch
			{ 
			}
		}

		private void UpdateRemoteControl()
		{
			PageRemoteControl pageRemoteControl = GetTemplateChild("PART_PageRemoteControl") as PageRemoteControl;
			PagePlayVideo pagePlayVideo = GetTemplateChild("PART_PagePlayVideo") as PagePlayVideo;
			PagePlaybackControl pagePlaybackControl = GetTemplateChild("PART_PagePlaybackControl") as PagePlaybackControl;
			if (pagePlaybackControl != null)
			{
				// The remote toggle is enabled only when there is a player and a remote with
				// positive native width and height.
				bool playVideoResourceIsAccessible = pagePlayVideo != null && pagePlayVideo.Player != null;
				bool useRemoteControls = false;
				if (pageRemoteControl != null)
				{
					var remote = pageRemoteControl.Remote;
					useRemoteControls = remote != null && remote.NativeWidth > 0 && remote.NativeHeight > 0;
				}

				pagePlaybackControl.IsRemoteEnabled = playVideoResourceIsAccessible && useRemoteControls;

				// A disabled toggle is also unchecked, so the remote is never shown while it
				// cannot be used.
				if (!pagePlaybackControl.IsRemoteEnabled)
				{
					pagePlaybackControl.IsRemoteChecked = false;
				}
			}
		}

		private void SwitchRemoteControlOff()
		{
			PagePlaybackControl pagePlaybackControl = GetTemplateChild("PART_PagePlaybackControl") as PagePlaybackControl;
			if (pagePlaybackControl != null)
			{
				// Unchecked before it is disabled, so the remote is hidden and cannot be turned
				// back on until UpdateRemoteControl runs.
				pagePlaybackControl.IsRemoteChecked = false;
				pagePlaybackControl.IsRemoteEnabled = false;
			}
		}

		private void UpdateAspectRatio()
		{
			SelleVan selleVan = (SelleVan)Application.Current.Resources["SelleVan"];
			// Asks SelleVan to recompute the video size from the running stream; ResetAspectRatio
			// below returns it to the no-video size.
			selleVan.UpdateVideoSize();
		}
		private void ResetAspectRatio()
		{
			SelleVan selleVan = (SelleVan)Application.Current.Resources["SelleVan"];
			selleVan.RaiseVideoSizeReset();
		}
		#endregion Helper Methods
	}
}
