/*
 * Holds the choice made in the exit window, starting as KeepOpen, and raises a property change
 * only when that choice differs from the current one. The two read-only captions insert a fixed
 * name into resource format strings each time they are read.
 */
namespace Telrirex.TrayApplication.ViewModels
{
    using System.Reflection;

    using GartaDex;
    using GartaDex.Resources;

    [Obfuscation(Exclude = true)]
    internal class ExitWindowViewModel : ViewModelBase
    {
        public ExitResult ExitResult
        {
            get => this.myExitResult;
            set
            {
                if (this.myExitResult != value)
                {
                    this.myExitResult = value;
                    this.OnPropertyChanged();
                }
            }
        }
        private ExitResult myExitResult;

        /// <summary>
        /// The captions are rebuilt on every read, so they follow the current resource strings.
        /// </summary>
        public string KeepBackgroundReportingRunningCaption => string.Format(StringResources.KeepBackgroundReportingRunningCaption, "Jet");
        public string ReportsAreStillRunningMessageCaption  => string.Format(StringResources.ReportsAreStillRunningMessage, "Jet");

        public ExitWindowViewModel()
        {
            this.ExitResult = ExitResult.KeepOpen;
        }
    }
}
