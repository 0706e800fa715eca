/*
 * The page navigation of the main window (App resource "Navigator"). It keeps the current page and
 * the pages visited before it, and raises PageChanged for every change, which the window passes to
 * PageViewer.OpenPage. The skin's navigation data (NavigatorPages, read by Load) gives each page's
 * navigation bar; a page's back button sends to the page it names, or, named
 * PART_LAST_VISITED_PAGE or without data, to the page visited before.
 */
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Xml.Serialization;

namespace ObreVel.Navigation
{
    public class NavigatorManager : DependencyObject
    {
        public delegate void PageChangedEventHandler(NavigatorManager sender, string oldPage, string newPage, bool isBack);

        public event PageChangedEventHandler PageChanged;

        public static readonly DependencyProperty CurrentPageProperty =
            DependencyProperty.Register("CurrentPage", typeof(string), typeof(NavigatorManager));

        private readonly Stack<string> _visitedPages = new Stack<string>();
        private string _startPage;

        public string CurrentPage
        {
            get { return (string)GetValue(CurrentPageProperty); }
            private set { SetValue(CurrentPageProperty, value); }
        }

        /// <summary>
        /// The navigation bar of each page; null until the skin's data is loaded.
        /// </summary>
        public NavigatorPages Pages { get; set; }

        /// <summary>
        /// Reads the navigation data (NavigatorPages as XML).
        /// </summary>
        public void Load(string fileName)
        {
            using (Stream stream = File.OpenRead(fileName))
            {
                Pages = (NavigatorPages)new XmlSerializer(typeof(NavigatorPages)).Deserialize(stream);
            }
        }

        /// <summary>
        /// The navigation data of the page; null when there is none.
        /// </summary>
        public NavigatorPage GetPage(string name)
        {
            if (Pages != null && Pages.Pages != null)
            {
                foreach (NavigatorPage page in Pages.Pages)
                {
                    if (page.Name == name)
                        return page;
                }
            }
            return null;
        }

        /// <summary>
        /// Goes to the page, the current one becoming the page visited before it. The first page
        /// opened is the start page.
        /// </summary>
        public void OpenPage(string name)
        {
            if (string.IsNullOrEmpty(name) || name == CurrentPage)
                return;

            if (CurrentPage == null)
                _startPage = name;
            else
                _visitedPages.Push(CurrentPage);

            ChangePage(name, false);
        }

        /// <summary>
        /// Goes where the current page's back button sends; false when it has none to go to.
        /// </summary>
        public bool GoBack()
        {
            string target = XamlPartNames.PART_LAST_VISITED_PAGE;
            NavigatorPage page = GetPage(CurrentPage);
            if (page != null)
            {
                if (page.BackButton == null || string.IsNullOrEmpty(page.BackButton.PageName))
                    return false;
                target = page.BackButton.PageName;
            }

            if (target == XamlPartNames.PART_LAST_VISITED_PAGE)
            {
                if (_visitedPages.Count == 0)
                    return false;
                target = _visitedPages.Pop();
            }

            ChangePage(target, true);
            return true;
        }

        /// <summary>
        /// Back to the start page, forgetting the pages visited.
        /// </summary>
        public void ResetPage()
        {
            _visitedPages.Clear();
            if (_startPage != null && _startPage != CurrentPage)
                ChangePage(_startPage, false);
        }

        private void ChangePage(string name, bool isBack)
        {
            string oldPage = CurrentPage;
            CurrentPage = name;

            if (PageChanged != null)
                PageChanged(this, oldPage, name, isBack);
        }
    }
}
