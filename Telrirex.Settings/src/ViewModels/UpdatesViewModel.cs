using System;
using System.Reflection;
using System.Windows.Input;
using TalbeTia;
using GartaDex;
using GartaDex.Resources;

namespace Telrirex.Settings.ViewModels
{
    /// <summary>
    /// The Updates page: whether new versions are announced, and a check made now.
    /// </summary>
    [Obfuscation(Exclude = true)]
    internal class UpdatesViewModel : PageViewModel
    {
        private readonly bool myWasEnabled = JetSettings.Instance.IsSoftwareUpdateEnabled;
        private ICommand myCheckForUpdatesCommand;

        public UpdatesViewModel(IntPtr windowHandle) : base(StringResources.UpdatesSettingsPageHeader, StringResources.UpdatesCaption)
        {
            WindowHandle = windowHandle;
        }

        private IntPtr WindowHandle { get; }

        public bool IsSoftwareUpdateEnabled
        {
            get => JetSettings.Instance.IsSoftwareUpdateEnabled;
            set
            {
                JetSettings.Instance.IsSoftwareUpdateEnabled = value;
                OnPropertyChanged(nameof(IsSoftwareUpdateEnabled));
            }
        }

        /// <summary>
        /// True when the notifications were on as the window opened and are off now.
        /// </summary>
        public bool WasDisabled => myWasEnabled && !IsSoftwareUpdateEnabled;

        /// <summary>
        /// Checks at once, and offers a newer version in a window over the settings window.
        /// </summary>
        public ICommand CheckForUpdatesCommand => myCheckForUpdatesCommand ?? (myCheckForUpdatesCommand = new Command(() =>
        {
            UpdateAvailableManager.Instance?.PerformCheck(isManuallyChecking: true);
            if (UpdateAvailableManager.Instance != null && !UpdateAvailableManager.Instance.IsCurrent)
            {
                UpdateAvailableManager.Instance.ShowWindow(WindowHandle);
            }
        }));
    }
}
