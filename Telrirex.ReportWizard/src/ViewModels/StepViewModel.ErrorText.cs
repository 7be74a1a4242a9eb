namespace Telrirex.ReportWizard.ViewModels
{
    internal partial class StepViewModel
    {
        /// <summary>
        /// The message a step shows under the wizard (the item limit); the wizard shows it while
        /// it is set.
        /// </summary>
        public string ErrorText
        {
            get { return ValidationErrorText; }
            set { ValidationErrorText = value; }
        }
    }
}
