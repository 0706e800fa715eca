/*
 * The setup wizard's script object (window.external of its web page): the page reads the
 * wizard's startup context from it and reports back through it. The page calls
 * CallMethod(name, args) with a property or method name of this class and the method's
 * arguments as ExternalContext reads them: entries "parameter\tvalue" separated by "\n".
 */
using System.Runtime.InteropServices;
using ObreVel.Core;

namespace ObreVel.Pages
{
    [ComVisible(true)]
    public class SetupWizardExternals
    {
        private readonly SetupWizard _wizard;

        internal SetupWizardExternals(SetupWizard wizard)
        {
            _wizard = wizard;
        }

        #region Startup context

        /// <summary>
        /// The name of the SetupWizardMode.
        /// </summary>
        public string Mode { get; internal set; }

        public string SessionId { get; internal set; }

        public string FinderId { get; internal set; }

        public string Password { get; internal set; }

        public string IpAddress { get; internal set; }

        public int PortNumber { get; internal set; }

        #endregion

        #region Called by the page

        public object CallMethod(string name, string args)
        {
            return ExternalContext.CallMethod(this, name, args);
        }

        public bool IsMethodExists(string name)
        {
            return ExternalContext.IsMethodExists(this, name);
        }

        public void UpdateIxdarel(string ixdarelId, string finderId, string name, string countryId, string username, string password)
        {
            _wizard.OnUpdateIxdarel(ixdarelId, finderId, name, countryId, username, password);
        }

        public void AuthorizationComplete()
        {
            _wizard.OnAuthorizationComplete();
        }

        public void CloseDialog()
        {
            _wizard.OnCloseDialog();
        }

        public void SetCanBeClosed(bool canBeClosed)
        {
            _wizard.CanBeClosed = canBeClosed;
        }

        #endregion
    }
}
