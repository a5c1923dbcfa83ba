namespace ObroVik.SetupWizard {
    partial class SetupWizardForm {
    }
}
