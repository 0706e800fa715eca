/*
 * Page that behaves exactly like PageMessageBox; its overrides only call the base implementations,
 * so the buttons and options-button handling apply unchanged.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Automation.Peers;
using System.Windows.Automation;

namespace ObreVel.Pages
{
    public class PageStartConfigAssistant : PageMessageBox
    {
        public PageStartConfigAssistant()
        {
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
        }



        public override void OnPageEnter()
        {          
            base.OnPageEnter();
        }
    }
}
