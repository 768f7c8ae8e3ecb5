/*
 * Contract a wizard step uses to drive its host: move to a named step or back, toggle its own
 * navigation buttons, toggle the wait state, share values through the Properties dictionary, and
 * reach the remote proxy, prompt factory and error provider. StepState names the four states a
 * step can have.
 */
using System.Collections.Generic;
using ZalreTix.Wizard.Steps;
using ZalreTix.Remote.Server;
using ZalreTix.Client.Commands;
using ZalreTix.Client.Remoting;
using System.Windows.Forms;

namespace ZalreTix.Wizard
{
    public interface IWizardFlowManager
    {
        Dictionary<string, object> Properties { get; }
        IXPathSelector PathSelector { get; }
        IXPeerService PeerService { get; }
        RemoteServerProxy Proxy { get; }
        PromptFactory Prompt { get; }
        ErrorProvider ErrorProvider { get; }

        bool WaitingState { get; set; }

        /// <summary>
        /// "exit" and "start_zalretix" close the wizard instead of naming a step.
        /// </summary>
        void GoToStep(string nextStep,object ctxt);
        void GoBack();
        void ChangeActionState(IWizardStep step, WizardActions action, bool enable);
    }

    public enum StepState
    {
        ToBeDone,
        Skipped,
        Current,
        Done
    }
}
