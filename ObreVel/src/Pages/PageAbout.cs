/*
 * The About page of the player screen: the program's version (Version) and a close button
 * (PART_ButtonClose) that hides the page and raises Exit.
 */
using System.Reflection;
using System.Windows;

namespace ObreVel.Pages
{
    public class PageAbout : PageBase
    {
        public string Version
        {
            get { return (Assembly.GetEntryAssembly() ?? typeof(PageAbout).Assembly).GetName().Version.ToString(); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            AddClickHandler("PART_ButtonClose", ButtonClose_Click);
        }

        private void ButtonClose_Click(object sender, RoutedEventArgs e)
        {
            Visibility = Visibility.Hidden;
            OnExit();
        }
    }
}
