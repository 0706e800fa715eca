/*
 * Steps the assistant the way a host does: its Next and Back move State by one, Share jumps to the
 * share page, and finishing, skipping or closing hides it.
 */
using System.Windows;
using CalbeNia.WPF.SelleVanControls;

namespace ControlsExample
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            assistant.StateNext += delegate { assistant.State = assistant.State + 1; };
            assistant.StatePrevious += delegate { assistant.State = assistant.State - 1; };
            assistant.StateShare += delegate { assistant.State = ClipNSlingState.ClipShare; };
            assistant.CNSFinish += delegate { Done("Shared: " + assistant.PageClipTitle.ClipTitle); };
            assistant.CNSSkip += delegate { Done("Shared without extras: " + assistant.PageClipTitle.ClipTitle); };
            assistant.CNSClose += delegate { Done("Closed"); };
        }

        private void StartClip_Click(object sender, RoutedEventArgs e)
        {
            status.Text = "";
            assistant.State = ClipNSlingState.Intro;
        }

        private void Done(string text)
        {
            status.Text = text;
            assistant.State = ClipNSlingState.None;
        }
    }
}
