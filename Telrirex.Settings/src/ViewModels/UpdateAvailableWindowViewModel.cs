/*
 * Drives the update window through a small state machine: one private state value decides the
 * message and every boolean the view binds to for buttons and panels. Callers move it with the
 * Set...State methods, and each transition clears the progress text and then notifies all
 * properties at once. The constructor puts it in the Begin state.
 */
using System.Reflection;
using GartaDex;
using GartaDex.Resources;

namespace Telrirex.Settings.ViewModels
{
    /// <summary>
    /// The steps of the update window: offer, compatibility warning, download, and its end
    /// (completed, cancelled or skipped). Each step sets the message and which buttons show.
    /// </summary>
    [Obfuscation(Exclude = true)]
    internal class UpdateAvailableWindowViewModel : ViewModelBase
    {
        private enum UpdateState
        {
            Begin,
            CompatibilityWarning,
            Downloading,
            Completed,
            Cancelled,
            Skipped
        }

        /// <summary>
        /// Already Begin by default, but the constructor still calls SetBeginState so the same
        /// reset path runs.
        /// </summary>
        private UpdateState myState;
        private string myAsyncProgressText;

        public UpdateAvailableWindowViewModel()
        {
            SetBeginState();
        }

        /// <summary>
        /// Centralized data source settings come from the service tier, which a newer add-in may
        /// not match, so the user is warned before downloading.
        /// </summary>
        public bool ShowDataSourceCompatibilityWarning => TelrirexSettings.Instance.UseCentralizedSettings;

        /// <summary>
        /// These Is and Can properties are computed from myState, so they only refresh through
        /// SetState's blanket notification.
        /// </summary>
        public bool IsBeginState => myState == UpdateState.Begin;

        public bool IsDownloadingState => myState == UpdateState.Downloading;

        public bool IsCompletedState => myState == UpdateState.Completed;

        /// <summary>
        /// Download stays available from the compatibility warning so the user can go ahead from
        /// there; Back is offered from the warning and after a cancel.
        /// </summary>
        public bool CanDownload => myState == UpdateState.Begin || myState == UpdateState.CompatibilityWarning;

        public bool CanGoBack => myState == UpdateState.CompatibilityWarning || myState == UpdateState.Cancelled;

        public string Message
        {
            get
            {
                // Begin has no case of its own and falls to the default caption.
                switch (myState)
                {
                    case UpdateState.CompatibilityWarning:
                        return StringResources.UpdateAvailableCompatibilityWarningMessage;
                    case UpdateState.Downloading:
                        return StringResources.DownloadingUpdatePleaseWaitMessage;
                    case UpdateState.Completed:
                        return StringResources.DownloadCompleteMessage;
                    case UpdateState.Cancelled:
                        return StringResources.DownloadCancelledMessage;
                    case UpdateState.Skipped:
                        return StringResources.UpdateSkippedMessage;
                    default:
                        return StringResources.UpdateAvailableCaption;
                }
            }
        }

        public string AsyncProgressText
        {
            get => myAsyncProgressText;
            set
            {
                // Setting the same text again raises nothing; any step change resets it to empty.
                if (myAsyncProgressText != value)
                {
                    myAsyncProgressText = value;
                    OnPropertyChanged(nameof(AsyncProgressText));
                }
            }
        }

        public void SetBeginState() => SetState(UpdateState.Begin);

        public void SetCompatibilityWarningState() => SetState(UpdateState.CompatibilityWarning);

        public void SetDownloadingState() => SetState(UpdateState.Downloading);

        public void SetCompletedState() => SetState(UpdateState.Completed);

        public void SetCancelledState() => SetState(UpdateState.Cancelled);

        public void SetSkippedState() => SetState(UpdateState.Skipped);

        private void SetState(UpdateState state)
        {
            myState = state;
            // Cleared before the blanket notification, so the view never shows the previous step's
            // progress under the new message.
            AsyncProgressText = string.Empty;
            // Every derived property depends on the state.
            OnPropertyChanged(string.Empty);
        }
    }
}
