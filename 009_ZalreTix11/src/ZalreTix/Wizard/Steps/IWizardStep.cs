/*
 * Contract for one wizard page: it names and titles itself, receives its flow manager, lists its
 * navigation actions, reports which are enabled, and handles them.
 */
using System.Collections.Generic;

namespace ZalreTix.Wizard.Steps
{
    public interface IWizardStep
    {
        string StepTitle { get; }
        string StepName { get; }

        void RegisterFlowManager(IWizardFlowManager wfm);

        List<WizardActions> AvailableActions { get; }
        void DoAction(WizardActions action);
        bool IsActionEnabled(WizardActions action);
    }

    public enum WizardActions
    {
        GoBack,
        GoNext,
        Cancel,
        Finish
    }
}
