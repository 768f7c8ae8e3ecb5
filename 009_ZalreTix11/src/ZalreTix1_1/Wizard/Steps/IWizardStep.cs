/*
 * Contract each wizard page fulfils: a title and a name, a hookup to the flow manager, and
 * cancellation.
 */
using System.Windows.Forms;

namespace ZalreTix1_1.Wizard.Steps
{
    public interface IWizardStep
    {
        string StepTitle { get; }
        string StepName { get; }
        void RegisterFlowManager(IWizardFlowManager wfm);
        void Cancel();
    }
}
