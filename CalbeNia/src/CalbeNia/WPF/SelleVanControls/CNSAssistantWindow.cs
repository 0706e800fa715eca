/*
 * Runs a multi-page assistant for making a clip: the State property decides which of six template
 * pages is visible. The control turns the pages' Next, Back, Preview, Share and close signals into
 * its own events. Nothing here sets State; a host listens to those events and sets State in
 * response, which collapses every page except the one for that step. Pages are found by part name
 * when the template is applied, and any missing part is skipped. Entering Intro clears the text on
 * the title and WIO pages so each pass starts empty.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace CalbeNia.WPF.SelleVanControls
{
    /// <summary>
    /// Convert only casts value to ClipNSlingState and returns it, so the bound value must already
    /// be of that enum type.
    /// </summary>
    [ValueConversion(typeof(String), typeof(ClipNSlingState))]
    public class ClipNSlingStateConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return (ClipNSlingState)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.Exception("The method or operation is not implemented.");
        }

        #endregion
    }

    public class CNSAssistantWindow : UserControl
    {
        /// <summary>
        /// Defaults to ShowAll, so every page is visible until a host picks a step; each change
        /// runs StateChanged through OnStateChanged.
        /// </summary>
        public static DependencyProperty StateProperty =
            DependencyProperty.Register("State", typeof(ClipNSlingState), typeof(CNSAssistantWindow),
                new FrameworkPropertyMetadata(ClipNSlingState.ShowAll, new PropertyChangedCallback(OnStateChanged)));


        
    

        /// <summary>
        /// Raised with this control as sender when the intro, mark, thumbnail, title or WIO page
        /// signals Next; StatePrevious is the matching event for Back on those pages.
        /// </summary>
        public event EventHandler StateNext;

        public event EventHandler StatePrevious;

        /// <summary>
        /// Raised when the title page raises Share.
        /// </summary>
        public event EventHandler StateShare;

        /// <summary>
        /// Raised when the mark page raises Preview.
        /// </summary>
        public event EventHandler CNSPreview;

        /// <summary>
        /// The share page's Next raises CNSFinish and its Back raises CNSSkip, instead of the
        /// StateNext and StatePrevious events the other pages use.
        /// </summary>
        public event EventHandler CNSFinish;

        public event EventHandler CNSSkip;

        public event EventHandler CNSClose;


        /// <summary>
        /// Template part names looked up in OnApplyTemplate; a part of the wrong type is treated
        /// like a missing one and leaves its field null.
        /// </summary>
        private const string ButtonCloseElementName = "PART_ButtonExit";
        private const string PageIntroElementName        = "PART_PageIntro";
        private const string PageClipMarkElementName      = "PART_PageClipMark";
        private const string PageClipThumbnailElementName = "PART_PageClipThumbnail";
        private const string PageClipTitleElementName     = "PART_PageClipTitle";
        private const string PageClipWIOElementName       = "PART_PageClipWIO";
        private const string PageClipShareElementName     = "PART_PageClipShare";

        /// <summary>
        /// Defaults to false.
        /// </summary>
        public static DependencyProperty IsClipSelectionSizeValidProperty =
            DependencyProperty.Register("IsClipSelectionSizeValid", typeof(bool), typeof(CNSAssistantWindow),
                new UIPropertyMetadata(false));

 

        Button _buttonClose;

        /// <summary>
        /// Each page field stays null until the template is applied, or for good if its part is
        /// absent, so every use checks for null first.
        /// </summary>
        CNSPageIntro _pageIntro;
        CNSPageClipMark _pageClipMark;
        CNSPageClipThumbnail _pageClipThumbnail;
        CNSPageClipTitle _pageClipTitle;
        CNSPageClipWIO _pageClipWIO;
        CNSPageClipShare _pageClipShare;

        public CNSAssistantWindow()
        {
            
        }

        public ClipNSlingState State
        {
            get { return (ClipNSlingState)GetValue(StateProperty); }
            set { SetValue(StateProperty, value);}
        }

        public bool IsClipSelectionSizeValid
        {
            get { return (bool)GetValue(IsClipSelectionSizeValidProperty); }
            set { this.SetValue(IsClipSelectionSizeValidProperty, value); }
        }

        /// <summary>
        /// Lets the host reach the title page, for example to read what the user entered; it
        /// returns null before the template is applied.
        /// </summary>
        public CNSPageClipTitle PageClipTitle
        {
            get { return _pageClipTitle; }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            this.ButtonClose = (this.GetTemplateChild(ButtonCloseElementName) as Button);
            
            if (this.ButtonClose != null)
            {
                this.ButtonClose.Click += new RoutedEventHandler(ButtonClose_Click);
            }

            _pageIntro = (this.GetTemplateChild(PageIntroElementName) as CNSPageIntro);
            // AddCNSPageEventHandlers accepts null, so a missing part leaves the other pages
            // working.
            AddCNSPageEventHandlers(_pageIntro);

            _pageClipMark = (this.GetTemplateChild(PageClipMarkElementName) as CNSPageClipMark);
            AddCNSPageEventHandlers(_pageClipMark);
            if (_pageClipMark != null)
                _pageClipMark.Preview += new EventHandler(_pageClipMark_Preview);

            _pageClipThumbnail = (this.GetTemplateChild(PageClipThumbnailElementName) as CNSPageClipThumbnail);
            AddCNSPageEventHandlers(_pageClipThumbnail);

            _pageClipTitle = (this.GetTemplateChild(PageClipTitleElementName) as CNSPageClipTitle);
            AddCNSPageEventHandlers(_pageClipTitle);
            if (_pageClipTitle != null)
                _pageClipTitle.Share += new EventHandler(_pageClipTitle_Share);

            _pageClipWIO = (this.GetTemplateChild(PageClipWIOElementName) as CNSPageClipWIO);
            AddCNSPageEventHandlers(_pageClipWIO);            

            _pageClipShare = (this.GetTemplateChild(PageClipShareElementName) as CNSPageClipShare);
            // The share page is not passed to AddCNSPageEventHandlers, so its Next and Back go
            // only to the handlers wired here.
            if (_pageClipShare != null)
            {
                _pageClipShare.Back += new EventHandler(_pageClipShare_Back);
                _pageClipShare.Next += new EventHandler(PageClipShare_Next);
            }

            // Applies the current State now, because a State set before the template was applied
            // found every page field null and changed no visibility.
            StateChanged();

        }

        void _pageClipMark_Preview(object sender, EventArgs e)
        {
            // Each forwarding handler checks its event for null and raises it with the assistant
            // as sender, so subscribers never see the page that fired.
            if (CNSPreview != null)
                CNSPreview(this, new EventArgs());
        }

        void _pageClipShare_Back(object sender, EventArgs e)
        {
            if (CNSSkip != null)
                CNSSkip(this, new EventArgs());
        }

        void _pageClipTitle_Share(object sender, EventArgs e)
        {
            if (StateShare != null)
                StateShare(this, new EventArgs());
        }

        void PageClipShare_Next(object sender, EventArgs e)
        {
            if (CNSFinish != null)
                CNSFinish(this, new EventArgs());
        }

        private void AddCNSPageEventHandlers(CNSPageBase page)
        {
            if (page != null)
            {
                page.Next += new EventHandler(pageClip_Next);
                page.Back += new EventHandler(pageClip_Back);
            }
        }
 
        private void pageClip_Back(object sender, EventArgs e)
        {
            if (StatePrevious != null)
                StatePrevious(this, new EventArgs());
        }

        private void pageClip_Next(object sender, EventArgs e)
        {
            if (StateNext != null)
                StateNext(this, new EventArgs());
        }

        private void ButtonClose_Click(object sender, RoutedEventArgs e)
        {
            if (CNSClose != null)
                CNSClose(this, new EventArgs());
        }

        internal Button ButtonClose
        {
            get
            {
                return this._buttonClose;
            }
            set
            {
                this._buttonClose = value;
            }
        }


        void StateChanged()
        {
            // Each step shows exactly one page and collapses the rest, and Collapsed pages take no
            // layout space. None collapses all pages and ShowAll shows all; a value not listed
            // leaves visibility as it was.
            switch (this.State)
            {
                case ClipNSlingState.None:
                    ShowPage(_pageIntro, false);
                    ShowPage(_pageClipMark, false);
                    ShowPage(_pageClipThumbnail, false);
                    ShowPage(_pageClipTitle, false);
                    ShowPage(_pageClipWIO, false);
                    ShowPage(_pageClipShare, false);

                    break;

                case ClipNSlingState.Intro:
                    // Reset runs before the intro appears, so returning to Intro discards the
                    // title, description, tags, program name and channel name entered in a
                    // previous pass.
                    Reset();
                    ShowPage(_pageIntro, true);
                    ShowPage(_pageClipMark, false);
                    ShowPage(_pageClipThumbnail, false);
                    ShowPage(_pageClipTitle, false);
                    ShowPage(_pageClipWIO, false);
                    ShowPage(_pageClipShare, false);

                    break;

                case ClipNSlingState.ClipMarkers:
                    ShowPage(_pageIntro, false);
                    ShowPage(_pageClipMark, true);
                    ShowPage(_pageClipThumbnail, false);
                    ShowPage(_pageClipTitle, false);
                    ShowPage(_pageClipWIO, false);
                    ShowPage(_pageClipShare, false);

                    break;

                case ClipNSlingState.ClipThumbnail:
                    ShowPage(_pageIntro, false);
                    ShowPage(_pageClipMark, false);
                    ShowPage(_pageClipThumbnail, true);
                    ShowPage(_pageClipTitle, false);
                    ShowPage(_pageClipWIO, false);
                    ShowPage(_pageClipShare, false);

                    break;

                case ClipNSlingState.ClipTitle:
                    ShowPage(_pageIntro, false);
                    ShowPage(_pageClipMark, false);
                    ShowPage(_pageClipThumbnail, false);
                    ShowPage(_pageClipTitle, true);
                    ShowPage(_pageClipWIO, false);
                    ShowPage(_pageClipShare, false);

                    break;

                case ClipNSlingState.ClipWIO:
                    ShowPage(_pageIntro, false);
                    ShowPage(_pageClipMark, false);
                    ShowPage(_pageClipThumbnail, false);
                    ShowPage(_pageClipTitle, false);
                    ShowPage(_pageClipWIO, true);
                    ShowPage(_pageClipShare, false);

                    break;

                case ClipNSlingState.ClipShare:
                    ShowPage(_pageIntro, false);
                    ShowPage(_pageClipMark, false);
                    ShowPage(_pageClipThumbnail, false);
                    ShowPage(_pageClipTitle, false);
                    ShowPage(_pageClipWIO, false);
                    ShowPage(_pageClipShare, true);

                    break;

                case ClipNSlingState.ShowAll:
                    ShowPage(_pageIntro, true);
                    ShowPage(_pageClipMark, true);
                    ShowPage(_pageClipThumbnail, true);
                    ShowPage(_pageClipTitle, true);
                    ShowPage(_pageClipWIO, true);
                    ShowPage(_pageClipShare, true);

                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Sets the text fields to empty strings; a page that is null is passed over.
        /// </summary>
        private void Reset()
        {
            if (_pageClipTitle != null)
            {
                _pageClipTitle.ClipTitle = "";
                _pageClipTitle.ClipDescription = "";
                _pageClipTitle.ClipTags = "";

            }

            if (_pageClipWIO != null)
            {
                _pageClipWIO.ProgramName = "";
                _pageClipWIO.ChannelName = "";
            }
        }
        private void ShowPage(CNSPageBase page, bool isVisible)
        {
            if (isVisible)
                this.SetVisibility(page, Visibility.Visible);
            else
                this.SetVisibility(page, Visibility.Collapsed);
        }

        /// <summary>
        /// Sets the Visibility property of the given CNSPageBase.
        /// </summary>
        private void SetVisibility(CNSPageBase page, Visibility visibility)
        {
            if (page != null)
                page.Visibility = visibility;
        }


        /// <summary>
        /// WPF calls this only when State actually changes, so setting the same step again does not
        /// rerun Reset.
        /// </summary>
        private static void OnStateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CNSAssistantWindow assistant = d as CNSAssistantWindow;
            assistant.StateChanged();
        }
    }
}
