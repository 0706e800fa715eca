using System.Collections.ObjectModel;
using SlingSDK.Core;
using SlingSDK.Requests;

namespace ObreVel.Core
{
    /// <summary>
    /// The inputs of a device. CurrentInput follows the device: setting it switches the device's
    /// input, and CurrentInputSwitched is raised when the device reports the switch.
    /// LoadConfigurations loads each input's configuration from the device, which needs an open
    /// session, and raises InputsLoaded once all have loaded. IsInputsLoaded holds for that session:
    /// IxdarelXAML clears it when the session closes, so the next start of play loads them again.
    /// </summary>
    public class InputXAMLList : ObservableCollection<InputXAML>
    {
        public delegate void CurrentInputSwitchedEventHandler(object sender, InputXAML xinput);

        public delegate void LoadedEventHandler(object sender);

        public event CurrentInputSwitchedEventHandler CurrentInputSwitched;
        public event LoadedEventHandler InputsLoaded;

        private readonly InputCollection _inputs;
        private int _pendingLoads;
        private bool _loadFailed;

        public InputXAMLList(InputCollection inputs)
        {
            _inputs = inputs;
            foreach (Input input in inputs)
                Add(new InputXAML(input));

            _inputs.CurrentInputSwitched += Inputs_CurrentInputSwitched;
        }

        public bool IsInputsLoaded { get; internal set; }

        public InputXAML CurrentInput
        {
            get
            {
                foreach (InputXAML xinput in this)
                {
                    if (xinput.Input == _inputs.CurrentInput)
                        return xinput;
                }
                return null;
            }
            set { _inputs.CurrentInput = value.Input; }
        }

        public void LoadConfigurations()
        {
            if (_pendingLoads > 0)
                return;

            _pendingLoads = Count;
            _loadFailed = false;
            foreach (InputXAML xinput in this)
            {
                xinput.Input.ConfigurationLoaded += Input_ConfigurationLoaded;
                xinput.Input.LoadConfiguration();
            }
        }

        public void Dispose()
        {
            _inputs.CurrentInputSwitched -= Inputs_CurrentInputSwitched;
        }

        private void Input_ConfigurationLoaded(object sender, RequestCompletedEventArgs eventArgs)
        {
            ((Input)sender).ConfigurationLoaded -= Input_ConfigurationLoaded;
            _loadFailed |= eventArgs.Status != RequestCompletionStatus.Complete;
            if (--_pendingLoads > 0)
                return;

            // A failed load leaves the inputs unloaded, so the next start of play loads them again.
            IsInputsLoaded = !_loadFailed;
            if (IsInputsLoaded && InputsLoaded != null)
                InputsLoaded(this);
        }

        private void Inputs_CurrentInputSwitched(object sender, CurrentInputSwitchedEventArgs eventArgs)
        {
            if (CurrentInputSwitched != null)
                CurrentInputSwitched(this, CurrentInput);
        }
    }
}
