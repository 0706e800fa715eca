/*
 * The device directory: the devices of the App resource "IxdarelDirectory" in PART_listBoxIxdarel,
 * whose pick is the directory's SelectIxdarel. PART_buttonWatch watches the picked device
 * (PART_ScreenPlayer); PART_buttonProperty, PART_buttonAdd and PART_buttonRemove raise
 * PropertyIxdarel, AddIxdarel and RemoveIxdarel, for which the page viewer opens the device's pages;
 * PART_buttonHelp opens the online help. Watch, properties and remove need a picked device.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using ObreVel.Core;

namespace ObreVel.Pages
{
    public class PageIxdarelDirectory : PageBase
    {
        public event RoutedEventHandler AddIxdarel;
        public event RoutedEventHandler PropertyIxdarel;
        public event RoutedEventHandler RemoveIxdarel;

        private Selector _listBoxIxdarel;

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            _listBoxIxdarel = GetTemplateChild("PART_listBoxIxdarel") as Selector;
            if (_listBoxIxdarel != null)
            {
                _listBoxIxdarel.ItemsSource = GetIxdarelDirectory().IxdarelList;
                _listBoxIxdarel.SelectionChanged += new SelectionChangedEventHandler(ListBoxIxdarel_SelectionChanged);
            }

            AddClickHandler("PART_buttonWatch", ButtonWatch_Click);
            AddClickHandler("PART_buttonProperty", ButtonProperty_Click);
            AddClickHandler("PART_buttonAdd", ButtonAdd_Click);
            AddClickHandler("PART_buttonRemove", ButtonRemove_Click);
            AddClickHandler("PART_buttonHelp", ButtonHelp_Click);
            ShowSelection();
        }

        public override void OnPageEnter()
        {
            base.OnPageEnter();

            // The device pages may have changed the pick, or renamed a device (Ixdarel.Alias tells
            // no change): the items are drawn anew.
            if (_listBoxIxdarel != null)
            {
                _listBoxIxdarel.Items.Refresh();
            }
            ShowSelection();
        }

        private static SlingDirectoryXAML GetIxdarelDirectory()
        {
            return (SlingDirectoryXAML)Application.Current.Resources["IxdarelDirectory"];
        }

        private void ShowSelection()
        {
            IxdarelXAML ixdarel = GetIxdarelDirectory().SelectIxdarel;
            if (_listBoxIxdarel != null)
            {
                _listBoxIxdarel.SelectedItem = ixdarel;
            }

            EnableElement("PART_buttonWatch", ixdarel != null);
            EnableElement("PART_buttonProperty", ixdarel != null);
            EnableElement("PART_buttonRemove", ixdarel != null);
        }

        private void ListBoxIxdarel_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            GetIxdarelDirectory().SelectIxdarel = _listBoxIxdarel.SelectedItem as IxdarelXAML;
            ShowSelection();
        }

        private void ButtonWatch_Click(object sender, RoutedEventArgs e)
        {
            if (GetIxdarelDirectory().SelectIxdarel != null)
            {
                OnNavigationButtonClick("PART_ScreenPlayer");
            }
        }

        private void ButtonProperty_Click(object sender, RoutedEventArgs e)
        {
            if (PropertyIxdarel != null && GetIxdarelDirectory().SelectIxdarel != null)
                PropertyIxdarel(this, e);
        }

        private void ButtonAdd_Click(object sender, RoutedEventArgs e)
        {
            if (AddIxdarel != null)
                AddIxdarel(this, e);
        }

        private void ButtonRemove_Click(object sender, RoutedEventArgs e)
        {
            if (RemoveIxdarel != null && GetIxdarelDirectory().SelectIxdarel != null)
                RemoveIxdarel(this, e);
        }

        private void ButtonHelp_Click(object sender, RoutedEventArgs e)
        {
            ObreVel.Core.SelleVan selleVan = (ObreVel.Core.SelleVan)Application.Current.Resources["SelleVan"];
            if (selleVan != null)
            {
                selleVan.OpenExternalLink(DefinedValues._URL_SELLEVAN_HELP);
            }
        }
    }
}
